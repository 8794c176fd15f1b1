/*
 * Maps a file name to an icon colour. It takes the text after the first dot as the extension, asks
 * CommonFunctions.GetFileGeneric for its category, and picks a fixed hex colour for each known
 * category. Any failure or unknown category returns Color.Default.
 */
using ZalriTix.Helpers;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalriTix.Converters
{
    class FileIconColor : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The fallback returned for missing or unknown extensions and for any exception.
            Color iconColor = Color.Default;
            try
            {
                // A null value throws here and falls through to Color.Default.
                if (!string.IsNullOrEmpty(value.ToString()))
                {
                    //Get extension
                    string ext = value.ToString().Split('.')?[1];
                    string FileIconName = new CommonFunctions()?.GetFileGeneric(ext);

                    // A null category throws on ToLower and also ends with the default.
                    switch (FileIconName.ToLower())
                    {
                        case "image":   //Image                           
                            iconColor = Color.FromHex("#e32600");
                            break;
                        // The audio, pdf and powerpoint categories share this same hex value.
                        case "audio":            
                            iconColor = Color.FromHex("#fab132");
                            break;
                        case "compressed":            
                            iconColor = Color.FromHex("#829484");
                            break;
                        case "word":
                            iconColor = Color.FromHex("#004ba0");
                            break;
                        case "code":
                            iconColor = Color.FromHex("#2196F3");
                            break;
                        case "pdf":
                            iconColor = Color.FromHex("#fab132");
                            break;
                        case "excel":
                            iconColor = Color.FromHex("#0aa150");
                            break;
                        case "powerpoint":            
                            iconColor = Color.FromHex("#fab132");
                            break;
                        case "file":            
                            iconColor = Color.FromHex("#919191");
                            break;
                        case "video":            
                            iconColor = Color.FromHex("#e6206f");
                            break;
                        case "csv":            
                            iconColor = Color.FromHex("#67cc5e");
                            break;
                        // Categories not listed keep Color.Default.
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return iconColor;
        }

        /// <summary>
        /// One-way converter; binding back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
