/*
 * Chooses between a GFile's IconLink and ThumbnailLink, depending on whether the converter's
 * FileName property contains a dot. The bound value itself is ignored.
 */
using ZalriTix.Models;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalriTix.Converters
{
    public class GFileIconConverter : IValueConverter
    {
        /// <summary>
        /// Set on the converter instance, not taken from the binding, so it is shared by every use
        /// of this instance.
        /// </summary>
        public string FileName { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The ConverterParameter must be a GFile. A failed cast or a null FileName returns
                // null.
                var gFile = (GFile)parameter;
                // "notes" has one segment and gives IconLink; "a.png" gives ThumbnailLink.
                if (FileName.Split(new[] { '.' }).Length == 1) return gFile.IconLink;
                else return gFile.ThumbnailLink;
                
            }
            catch (Exception ex)
            {
                return null;
            }
           
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
