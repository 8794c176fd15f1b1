/*
 * Builds initials from text by upper-casing the first character of each space-separated word.
 * Empty input, null input or an error gives "?".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalriTix.Converters
{
    public class NameIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string str = string.Empty;
                if (!string.IsNullOrEmpty(value.ToString()))
                {
                    // Example: "blue  sky team" splits into four parts, one of them empty. The
                    // empty part is skipped, giving "BST".
                    string[] words = value.ToString().Split(' ');
                    foreach (string word in words)
                        if(word.Length>0) str +=  word.Substring(0, 1).ToUpper();
                    return str;
                }
                else
                {
                    // An empty string gives "?". A null value throws on ToString and also gives
                    // "?".
                    return "?";
                }
            }
            catch (Exception ex)
            {
                return "?";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
