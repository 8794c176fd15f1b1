/*
 * Converts strings to ImageSource, choosing a URI source for absolute non-file URIs and a file
 * source for everything else.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalriTix.Converters
{
    public class ImageSourceConverter : TypeConverter
    {
        public override bool CanConvertFrom(Type sourceType)
        {
            // Only string inputs are accepted as convertible.
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(CultureInfo culture, object value)
        {
            if (value == null)
                return null;

            var strValue = value as string;
            if (strValue != null)
            {
                Uri uri;
                if (Uri.TryCreate(strValue, UriKind.Absolute, out uri) && uri.Scheme != "file")
                {
                    return ImageSource.FromUri(uri);
                }
                return ImageSource.FromFile(strValue);
            }

            // Any non-null value that is not a string ends here.
            throw new InvalidOperationException(string.Format("Conversion failed: \"{0}\" into {1}", value, typeof(ImageSource)));
        }
    }
}
