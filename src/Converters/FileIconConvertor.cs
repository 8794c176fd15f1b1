/*
 * Maps a file name to a glyph string, following the same pipeline as FileIconColor: the text after
 * the first dot is sent to CommonFunctions.GetFileGeneric, and the category picks the glyph. Any
 * failure or unknown category returns the initial glyph.
 */
using ZalriTix.Helpers;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace  ZalriTix.Converters
{
    public class FileIconConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The fallback glyph for a null value, a name with no dot, a null or unknown category,
            // or any exception.
            string fileIcon = "\uf15c";
            try
            {
                if (!string.IsNullOrEmpty(value.ToString()))
                {
                    //Get extension
                    string ext = value.ToString().Split('.')?[1];
                    string FileIconName = new CommonFunctions()?.GetFileGeneric(ext);

                    switch (FileIconName.ToLower())
                    {
                        case "image":    //Image                           
                            fileIcon = "\uf1c5";
                            break;
                        case "audio":            
                            fileIcon = "\uf1c7";
                            break;
                        case "compressed":            
                            fileIcon = "\uf1c6";
                            break;
                        case "word":
                            fileIcon = "\uf1c2";
                            break;
                        case "code":
                            fileIcon = "\uf1c9";
                            break;
                        case "pdf":
                            fileIcon = "\uf1c1";
                            break;
                        case "excel":
                            fileIcon = "\uf1c3";
                            break;
                        case "powerpoint":            
                            fileIcon = "\uf1c4";
                            break;
                        // The "file" category gets a different glyph from the fallback above.
                        case "file":            
                            fileIcon = "\uf15b";
                            break;
                        case "video":            
                            fileIcon = "\uf1c8";
                            break;
                        case "csv":            
                            fileIcon = "\uf6dd";
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return fileIcon;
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
