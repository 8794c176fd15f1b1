/*
 * Turns a stored profile photo file name into an ImageSource. The image is streamed from
 * App.Appconfig?.S3Path joined with "/UserPhotos/", the trimmed "Client" preference and the file
 * name; "defaultprofile.png" is used when the value is empty or an error occurs.
 */
using ZalriTix.Helpers;
using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZalriTix.Converters
{
    public class ProfilePicURLConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (!string.IsNullOrEmpty(value?.ToString()))
                {
                    CommonFunctions CommFn = new CommonFunctions();
                    // A missing preference gives an empty client segment, so the path contains
                    // "//".
                    string strClient = Preferences.Get("Client", string.Empty);
                    // If App.Appconfig is null, the path starts with "/UserPhotos/".
                    string strImageURL = App.Appconfig?.S3Path + "/UserPhotos/" + strClient.Trim() + "/" + value.ToString();

                    // The lambda runs when the image loads, not here, so download failures happen
                    // outside this try block.
                    ImageSource src = ImageSource.FromStream(() =>
                    {
                        return CommFn.GetStreamFromUrl(strImageURL);
                    });
                    
                    return src;
                }
                else
                {
                    // Returns a file name string, not an ImageSource, for the image to load.
                    return "defaultprofile.png";
                }
            }
            catch (Exception ex)
            {
                return "defaultprofile.png";
            }     

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
