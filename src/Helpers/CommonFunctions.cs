/*
 * Shared helper methods for the app: clearing stored sign-in data, checking connectivity and
 * showing alerts or notifications, downloading and opening files under Config.PathApp, formatting
 * numbers for "decimal N digits" field types, spelling numbers in words, relative time stamps, AES
 * file encryption, secure storage with a Preferences fallback, external sign-in, regional settings
 * and the S3 client. Most methods catch their own exceptions and return a neutral value, such as
 * the input unchanged, "", -1, false or null, rather than throwing. The decimal helpers feed each
 * other: FloorFigure calls ConvertToDecimalPoint, which calls ConvertStringToDecimal, which calls
 * Floor. The three AES methods share KeySalt, so a file encrypted by one is only readable by
 * Decrypt with the same password. SetRegionalInfo stores the "Region" preference and builds an
 * AppConfig whose Region, "AP" or "US", is what ConfigureS3Client reads from App.Appconfig to pick
 * its signing region.
 */
using System.Threading.Tasks;
using Amazon.S3;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.Toasts;
using static ZalriTix.Helpers.Config;
using System.Text;
using System.Globalization;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.ComponentModel;
using ZalriTix.Interfaces;
using System.Linq;
using System.Collections.Generic;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Net.Http;
using ZalriTix.Models;
using Amazon;

namespace ZalriTix.Helpers
{
    /// <summary>
    /// The class has no instance fields; its only state is the static salt, the device Preferences
    /// and SecureStorage, so any instance behaves the same.
    /// </summary>
    public class CommonFunctions
    {
        /// <summary>
        /// The salt goes into every key derivation below: the AES key and IV both come from the
        /// password plus this salt, so changing it makes every file encrypted earlier unreadable by
        /// Decrypt.
        /// </summary>
        private static readonly byte[] KeySalt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        /// <summary>
        /// Signs the user out locally. The saved credentials (UserName, Client, Password,
        /// RememberMe) are kept only when RememberMe is true and the session was not a Microsoft,
        /// Google or admin-bypass sign-in. Every other session key is always removed.
        /// </summary>
        public void ClearAppData()
        {
            bool IsRemember_Me = Preferences.Get("RememberMe", false);
            var isMicrosoft = Preferences.Get("IsMicrosoft", "No");

            // These checks are case-sensitive and need exactly "Yes" or "true"; the Microsoft
            // check below lowercases first, so "yes" matches only there.
            if (!IsRemember_Me || isMicrosoft.Equals("Yes")
                                || Preferences.Get("IsGoogle", "No").Equals("Yes")
                                || Preferences.Get("IsAdminByepass", "false").Equals("true"))
            {
                Preferences.Remove("UserName");
                Preferences.Remove("Client");
                // The password is overwritten with an empty string rather than removed, so
                // GetLocalSecureDataAsync later returns "" for it.
                SecureStorage.SetAsync("Password", string.Empty);
                Preferences.Remove("RememberMe");
            }

            if (isMicrosoft.ToLower().Equals("yes"))
            {
                Preferences.Remove("MSAuthToken");
                Preferences.Remove("IsMicrosoft");
            }

            // Region is removed here as well, so SetRegionalInfo must run again before anything
            // reads it.
            Preferences.Remove("UserFullName");
            Preferences.Remove("Role");
            Preferences.Remove("Level");
            Preferences.Remove("MyPhoto");
            Preferences.Remove("Owner");
            Preferences.Remove("Workflows");
            Preferences.Remove("Format");
            Preferences.Remove("UserMailID");
            Preferences.Remove("IsLoggedIn");
            Preferences.Remove("IsNewSignup");
            Preferences.Remove("MaxFileUploadSize");
            Preferences.Remove("TrailFlag");
            Preferences.Remove("EncDec");
            Preferences.Remove("IsGoogle");
            Preferences.Remove("GroupID");
            Preferences.Remove("Field_Details");
            Preferences.Remove("Region");
        }

        /// <summary>
        /// Returns true for any NetworkAccess value whose name is not "None", so Local,
        /// ConstrainedInternet and Unknown all count as connected.
        /// </summary>
        public bool DoIHaveInternet()
        {
            try
            {
                var level = Connectivity.NetworkAccess;

                if (level.ToString().ToLower() != "none")
                {
                    return true;
                }
                else
                {
                    // The alert is queued on the UI thread and the method returns false at once,
                    // without waiting for the user to dismiss it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Welbevik",
                            "It seems that you are not connected to the internet. Please check your connection and then try again.", "OK");
                    });
                    return false;
                }
            }
            catch
            {
                // If reading connectivity throws, the method assumes a connection so that callers
                // still go ahead.
                return true;
            }
        }

        /// <summary>
        /// Shows a long toast through the platform IToastMessage implementation. Any failure, such
        /// as having no registered implementation, is swallowed, so a missing toast gives no error.
        /// </summary>
        public void ShowToastMessage(string strMessage)
        {
            try
            {
                DependencyService.Get<IToastMessage>().LongMessage(strMessage);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Posts a system notification. When a file name is given, CustomArgs carry that name and
        /// its full path under Config.PathApp; otherwise the dictionary stays empty.
        /// </summary>
        public void ShowToast(string strDescription, string strFileName = null)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            if (strFileName != null && strFileName.Length > 0)
            {
                var mPath = Path.Combine(Config.PathApp, strFileName);
                args.Add("FileName", strFileName);
                args.Add("FilePath", mPath);
            }
           
            var notificationOptions = new NotificationOptions()
            {
                Title = "Welbevik",
                Description = strDescription,
                IsClickable = true,
                WindowsOptions = new WindowsOptions
                {
                    LogoUri = "zalritix.png"
                },
                ClearFromHistory = false,
                AllowTapInNotificationCenter = false,
                AndroidOptions = new Plugin.Toasts.AndroidOptions
                {
                    HexColor = "#F99D1C",
                    ForceOpenAppOnNotificationTap = false,
                },
                CustomArgs = args
            };
            // The result callback is empty, so the outcome of the notification is ignored.
            DependencyService.Get<IToastNotificator>().Notify(
                e =>
                {
                }, notificationOptions);

        }
        /// <summary>
        /// Opens a downloaded file from Config.PathApp with the platform file viewer, passing the
        /// extension without its dot, so "report.pdf" gives "pdf".
        /// </summary>
        public void ViewFile(string strFileName)
        {
            try
            {
                // The work runs later on the UI thread, so this try only covers the queuing;
                // exceptions raised inside the lambda are not caught here.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var _sharedFileService = DependencyService.Get<ISharedFileService>();
                    var strFilePath = Path.Combine(Config.PathApp, strFileName);
                    _sharedFileService.ViewFile(strFileName, strFilePath, Path.GetExtension(strFileName).TrimStart('.'));
                });
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Downloads FileURL into Config.PathApp/FileName and returns the string "success" or
        /// "error" instead of throwing. The task finishes only once the download reaches a terminal
        /// state.
        /// </summary>
        public async Task<string> DownloadFileFromURI(string FileURL, string FileName)//FileURL= Complete File URL,FileName= file Name
        {
            try
            {
                
                Boolean isDownloading = true;
                IDownloadFile file = null;
                // Yielding first lets the awaiting caller resume before the download setup starts.
                await Task.Yield();
               
                // Inside Task.Run the loop calls IsDownloading again and again with no wait
                // between checks, which keeps a pool thread busy until the status leaves the
                // active states.
                await Task.Run(() =>
               {
                   var downloadManager = CrossDownloadManager.Current;

                   file = downloadManager.CreateDownloadFile(FileURL);
                   
                   // The lambda ignores its argument and always returns this one path. It is set
                   // on the shared CrossDownloadManager.Current before Start so that this file is
                   // written under that name.
                   downloadManager.PathNameForDownloadedFile = f => Path.Combine(Config.PathApp, FileName);
                   downloadManager.Start(file, true);
                   
                   while (isDownloading)
                       isDownloading = IsDownloading(file);

               });
                // Only COMPLETED counts as success; FAILED, CANCELED and a null file all give
                // "error".
                if (file?.Status == DownloadFileStatus.COMPLETED) return "success";
                else return "error";
                
            }
            catch (Exception ex)
            {
                return "error";
            }
        }

        /// <summary>
        /// Tells the polling loop whether to keep waiting. Initialized, paused, pending and running
        /// mean yes; a null file, the terminal states and any other status end the wait.
        /// </summary>
        private bool IsDownloading(IDownloadFile file )
        {
            if (file == null) return false;
            switch (file.Status)
            {
                case DownloadFileStatus.INITIALIZED:
                case DownloadFileStatus.PAUSED:
                case DownloadFileStatus.PENDING:
                case DownloadFileStatus.RUNNING:
                    return true;

                case DownloadFileStatus.COMPLETED:
                case DownloadFileStatus.FAILED:
                case DownloadFileStatus.CANCELED:
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Keeps only ASCII letters, digits, '.' and '_'. For example "My File-1.pdf" becomes
        /// "MyFile1.pdf". A null string throws, since nothing here catches.
        /// </summary>
        public string RemoveSpecialCharacters(string str)
        {
            var sb = new StringBuilder();

            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_')
                    sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Strips every comma, so "1,234,567.5" becomes "1234567.5"; null gives null.
        /// </summary>
        public string ReplaceComma(string value)
        {
            try
            {
                var strValue = value?.Replace(",", "");
                value = strValue;
                return strValue;
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Reads a 12-hour clock string in the invariant "hh:mm tt" form, so "02:30 PM" gives
        /// 14:30:00.
        /// </summary>
        public TimeSpan StringToTimeSpan(string value)
        {
            TimeSpan timespanValue = TimeSpan.Zero;
            try
            {
                if (value.Length > 0)
                {
                    DateTime dateValue;
                    // The TryParseExact result is not checked: on failure dateValue stays
                    // default(DateTime), whose TimeOfDay is zero, so bad input gives
                    // TimeSpan.Zero. Null input also gives zero, through the catch.
                    DateTime.TryParseExact(value, "hh:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue);
                    timespanValue = dateValue.TimeOfDay;
                }
            }
            catch
            {
            }

            return timespanValue;
        }

        /// <summary>
        /// Drops the last two characters, such as a trailing ", " separator: "a, b, " becomes "a,
        /// b". An empty string comes back as is. A one-character string makes Substring throw, and
        /// the catch returns it unchanged.
        /// </summary>
        public string FnTrimParameter(string value)
        {
            try
            {
                return value.Length > 0 ? value.Substring(0, value.Length - 2) : value;
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Decodes URL escapes with WebUtility.UrlDecode, which turns "%20" and "+" into spaces; if
        /// decoding throws, the input is returned.
        /// </summary>
        public string DecodeURI(string value)
        {
            try
            {
                return WebUtility.UrlDecode(value);
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Maps a field-name prefix from "G1_" to "G8_" onto a zero-based table index, so
        /// "G3_Amount" gives 2. The match is case-sensitive. Names shorter than three characters,
        /// other prefixes and null all give -1.
        /// </summary>
        public int GetTableIndexFromFieldName(string strFieldName)
        {
            int intIndex = -1;
            try
            {
                if (strFieldName.Length >= 3)
                {

                    switch (strFieldName.Substring(0, 3))
                    {
                        case "G1_":
                            intIndex = 0;
                            break;
                        case "G2_":
                            intIndex = 1;
                            break;
                        case "G3_":
                            intIndex = 2;
                            break;
                        case "G4_":
                            intIndex = 3;
                            break;
                        case "G5_":
                            intIndex = 4;
                            break;
                        case "G6_":
                            intIndex = 5;
                            break;
                        case "G7_":
                            intIndex = 6;
                            break;
                        case "G8_":
                            intIndex = 7;
                            break;
                        default:
                            intIndex = -1;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return intIndex;
        }

        /// <summary>
        /// Round-trips the value through float under the current culture, so input with more than
        /// about seven significant digits comes back rounded. Anything unparsable, including null,
        /// gives "0".
        /// </summary>
        public string ParseStringToFloat(string strValue)
        {
            try
            {
                float outValue = float.Parse(strValue);
                return outValue.ToString();
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Returns the position of the first element equal to strValue by ordinal string equality,
        /// or -1 when there is none or the array is null.
        /// </summary>
        public int FindIndexOf(string[] strSource, string strValue)
        {
            try
            {
                for (int i = 0; i < strSource.Length; i++)
                {
                    if (strSource[i] == strValue)
                    {
                        return i;
                    }
                }

                return -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Formats value by a field type label, matched case-insensitively. "decimal 2 digits" to
        /// "decimal 5 digits" give 2–5 places through ConvertStringToDecimal; any other label
        /// returns the value untouched. For example ("Decimal 3 Digits", "1234.5678") gives
        /// "1,234.567", because the extra digit is floored, not rounded.
        /// </summary>
        public string ConvertToDecimalPoint(string datatype, string value, bool Roundoff = false)
        {
            try
            {
                string outvalue = "";
                int decimalPlace = 2;

                // Null or the literal text "null" becomes "0" first, so a decimal type gives
                // "0.00" and a non-decimal type gives "0".
                if (value == null || value == "null")
                {
                    value = "0";
                }

                switch (datatype.ToLower())
                {
                    case "decimal 2 digits":
                        decimalPlace = 2;
                        break;
                    case "decimal 3 digits":
                        decimalPlace = 3;
                        break;
                    case "decimal 4 digits":
                        decimalPlace = 4;
                        break;
                    case "decimal 5 digits":
                        decimalPlace = 5;
                        break;
                    default:
                        decimalPlace = 0;
                        break;

                }

                // Zero means "not a decimal type", which is why the default branch uses 0.
                if (decimalPlace != 0)
                {
                    outvalue = ConvertStringToDecimal(value, decimalPlace, Roundoff);
                }
                else
                {
                    outvalue = value;
                }

                return outvalue;

            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Gives an entry placeholder with as many zero decimals as the type allows, such as
        /// "0.000" for three digits, or "Enter Value" for any other type. A null type gives ""
        /// through the catch.
        /// </summary>
        public string GetDecimalPlaceholderText(string strDataType)
        {
            string strText = "";
            try
            {
                switch (strDataType.ToLower())
                {
                    case "decimal 2 digits":
                        strText = "0.00";
                        break;
                    case "decimal 3 digits":
                        strText = "0.000";
                        break;
                    case "decimal 4 digits":
                        strText = "0.0000";
                        break;
                    case "decimal 5 digits":
                        strText = "0.00000";
                        break;
                    default:
                        strText = "Enter Value";
                        break;

                }

                return strText;

            }
            catch
            {
                return strText;
            }
        }

        /// <summary>
        /// Truncates toward negative infinity at the given number of places by scaling, flooring
        /// and scaling back. Floor(2.678, 2) gives 267.8, then 267, then 2.67; Floor(-2.671, 2)
        /// gives -2.68.
        /// </summary>
        public double Floor(double d, int decimals)
        {
            return Math.Floor(d * Math.Pow(10, decimals))
                            / Math.Pow(10, decimals);
        }

        /// <summary>
        /// Parses with the invariant culture, then formats with group separators and at most two
        /// decimals, rounding the rest: "1234567.456" gives "1,234,567.46" under an English
        /// culture. String.Format uses the current culture, so the separators in the output follow
        /// it. On failure the input is returned.
        /// </summary>
        public string AddCommaToValue(string value)//Input value should be presented in formate without comma.
        {
            try
            {
                return String.Format("{0:#,##0.##}", decimal.Parse(value, CultureInfo.InvariantCulture));
            }
            catch
            {
                return value;
            }
        }
        /// <summary>
        /// The returned value comes wholly from ConvertToDecimalPoint with no rounding, so decimals
        /// beyond the type's count are floored. For example ("decimal 2 digits", "12.349") gives
        /// "12.34".
        /// </summary>
        public string FloorFigure(string strDataType, string strValue)//Input value should be presented in formate without comma.
        {
            try
            {
                int decimalPlace = 2;

                switch (strDataType.ToLower())
                {
                    case "decimal 2 digits":
                        decimalPlace = 2;
                        break;
                    case "decimal 3 digits":
                        decimalPlace = 3;
                        break;
                    case "decimal 4 digits":
                        decimalPlace = 4;
                        break;
                    case "decimal 5 digits":
                        decimalPlace = 5;
                        break;
                    default:
                        decimalPlace = 2;
                        break;

                }

                // A bare "0" is widened to "0.00000" so that it still shows its decimals:
                // ("decimal 3 digits", "0") gives "0.000". With an unrecognised type,
                // ConvertToDecimalPoint returns "0.00000" as is.
                strValue = strValue == "0" ? "0.00000" : strValue;
                string[] strArray = strValue.ToString().Split('.');
                string remaining = strArray[0];
                string strDecimal = strArray.Length > 1 ? strArray[1] : "";

                if (strDecimal.Length > 0)
                {
                    var strout = remaining + "." + strDecimal.Substring(0, Math.Min(decimalPlace, strDecimal.Length));
                }

                return ConvertToDecimalPoint(strDataType, strValue);
            }
            catch
            {
                return strValue;
            }
        }

        /// <summary>
        /// Formats only the date part: the value is rebuilt at midnight, so any time specifiers in
        /// strFormat show zeros. A null value gives "".
        /// </summary>
        public string FormatDateValueFromDateTime(DateTime? dt, string strFormat)
        {
            try
            {
                if (dt.HasValue)
                {
                    DateTime? dtm = new DateTime(dt.Value.Year, dt.Value.Month, dt.Value.Day);
                    return dtm.Value.ToString(strFormat);
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return dt.Value.ToString(strFormat);
            }
        }


        /// <summary>
        /// Decodes the five named XML entities and turns each newline into a space. Numeric
        /// entities such as "&amp;#39;" are left as they are, and null comes back as null through
        /// the catch.
        /// </summary>
        public string HTMLDecode(string strValue)
        {
            try
            {

                return strValue.Replace("&lt;", "<")
                            .Replace("&amp;", "&")
                            .Replace("&gt;", ">")
                            .Replace("&quot;", @"""")
                            .Replace("&apos;", "'")
                            .Replace("\n"," ");
            }
            catch
            {
                return strValue;
            }
        }

        /// <summary>
        /// Removes ".00000", ".0000", ".000" and ".00", then trims. The longest pattern goes first
        /// so that "5.00000" becomes "5"; removing ".00" first would leave "5000".
        /// </summary>
        public string RemoveEmptyDecimalValue(string strValue)
        {
            try
            {
                return TrimValue( strValue.Replace(".00000","")
                                    .Replace(".0000", "")
                                    .Replace(".000","")
                                    .Replace(".00",""));
            }
            catch
            {
                return strValue;
            }
        }

        /// <summary>
        /// Trims surrounding whitespace; null is returned as null through the catch.
        /// </summary>
        public string TrimValue(string strValue)
        {
            try
            {
                return strValue.Trim();
            }
            catch
            {
                return strValue;
            }
        }

        /// <summary>
        /// Uses the current culture and the default number style, so leading signs, group
        /// separators and the local decimal separator are accepted; null simply gives false.
        /// </summary>
        public bool IsNumerOrDecimal(string s)
        {
            try
            {
                decimal d;
                return decimal.TryParse(s, out d);
            }catch
            {
               return false;
            }
        }
        /// <summary>
        /// Removes a "00:00:00" time part wherever it appears, then trims, so a date-time string
        /// ending in " 00:00:00" keeps only its date text.
        /// </summary>
        public string RemoveEmptyTimeValue(string strValue)
        {
            try
            {
                return TrimValue(strValue.Replace("00:00:00",""));
            }
            catch
            {
                return strValue;
            }
        }
        /// <summary>
        /// Parses value with "." as the decimal separator and NumberStyles.Any, so group commas, a
        /// sign, whitespace and currency symbols are allowed. It then floors the number to 2–5
        /// places and formats it with invariant grouping. For example ("1234.5678", 2) gives
        /// 1234.56, then "1,234.56". Unparsable input, or a place count outside 2–5, returns the
        /// input unchanged.
        /// </summary>
        public string ConvertStringToDecimal(string value, int decimalDegit, bool Roundoff = false)
        {
            string retValue = value;
            try
            {
                decimal dVal;


                if (decimal.TryParse(value, NumberStyles.Any,
           new NumberFormatInfo
           {
               NumberDecimalSeparator = "."
           }, out dVal))
                {
                    var dob = Convert.ToDouble(dVal, CultureInfo.InvariantCulture);
                    // With Roundoff the value is first rounded to a whole number by Math.Round on
                    // decimal, which rounds halves to even: 2.5 becomes 2 and so "2.00", while 3.5
                    // becomes "4.00".
                    double doubleValue = Roundoff ? Convert.ToDouble(Math.Round(dVal), CultureInfo.InvariantCulture)
                                                : Convert.ToDouble(dVal, CultureInfo.InvariantCulture);

                    if (decimalDegit == 2)
                    {
                        // The "N" format with the invariant culture shows two decimals, the same
                        // as "N2".
                        retValue = Floor(doubleValue, decimalDegit).ToString("N", CultureInfo.InvariantCulture);
                    }
                    else if (decimalDegit == 3)
                    {
                        retValue = Floor(doubleValue, decimalDegit).ToString("N3", CultureInfo.InvariantCulture);
                    }
                    else if (decimalDegit == 4)
                    {
                        retValue = Floor(doubleValue, decimalDegit).ToString("N4", CultureInfo.InvariantCulture);
                    }
                    else if (decimalDegit == 5)
                    {
                        retValue = Floor(doubleValue, decimalDegit).ToString("N5", CultureInfo.InvariantCulture);
                    }

                }

            }
            catch (Exception ex)
            {
            }

            return retValue;
        }

        /// <summary>
        /// Encrypts the input file into outputfilePath, creating or overwriting it, and returns
        /// false on any error, which can leave a partial output file behind. It uses Aes.Create
        /// defaults, which are CBC mode with PKCS7 padding.
        /// </summary>
        public bool EncryptFile(string inputFilePath, string outputfilePath, string EncryptionKey)
        {
            try
            {
                using (Aes encryptor = Aes.Create())
                {
                    using (Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, KeySalt))
                    {
                        // Key and IV are read one after the other from the same PBKDF2 stream over
                        // the password and KeySalt. The same password therefore always gives the
                        // same key and IV, and Decrypt depends on that to rebuild them.
                        encryptor.Key = pdb.GetBytes(32);
                        encryptor.IV = pdb.GetBytes(16);
                        using (FileStream fsCrypt = new FileStream(outputfilePath, FileMode.Create))
                        {
                            // Disposing the CryptoStream at the end of this block writes the final
                            // padded block; the output is incomplete until then.
                            using (CryptoStream cs = new CryptoStream(fsCrypt, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                            {

                                using (FileStream fsIn = new FileStream(inputFilePath, FileMode.Open))
                                {
                                    int data;
                                    while ((data = fsIn.ReadByte()) != -1)
                                    {
                                        cs.WriteByte((byte)data);
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Encrypts from the stream's current position to its end into a new MemoryStream, which
        /// the caller then owns. The input stream is not disposed here, and null is returned on
        /// failure.
        /// </summary>
        public System.IO.Stream EncryptFileFromStream(string EncryptionKey, System.IO.Stream fileStream)
        {
            try
            {
                using (Aes encryptor = Aes.Create())
                {
                    using (Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, KeySalt))
                    {
                        encryptor.Key = pdb.GetBytes(32);
                        encryptor.IV = pdb.GetBytes(16);
                        System.IO.MemoryStream processedStream = new System.IO.MemoryStream();
                        // This CryptoStream is not disposed, because disposing would also close
                        // the MemoryStream that is returned.
                        CryptoStream cs = new CryptoStream(processedStream, encryptor.CreateEncryptor(), CryptoStreamMode.Write);
                        int data;
                        while ((data = fileStream.ReadByte()) != -1)
                        {
                            cs.WriteByte((byte)data);
                        }
                        // Without this explicit flush the last padded block would never reach
                        // processedStream.
                        cs.FlushFinalBlock();
                        // The result is rewound so that the caller can read or upload it from the
                        // start.
                        processedStream.Seek(0, System.IO.SeekOrigin.Begin);

                        return processedStream;
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Reverses EncryptFile: the same password and KeySalt rebuild the key and IV, and the
        /// input is decrypted byte by byte into outputfilePath. A wrong password usually fails the
        /// padding check and throws, which gives false and can leave a partial output file.
        /// </summary>
        public bool Decrypt(string inputFilePath, string outputfilePath, string EncryptionKey)
        {
            try
            {
                using (Aes encryptor = Aes.Create())
                {
                    using (Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, KeySalt))
                    {
                        encryptor.Key = pdb.GetBytes(32);
                        encryptor.IV = pdb.GetBytes(16);
                        using (CryptoStream cs = new CryptoStream(new System.IO.FileStream(inputFilePath, FileMode.Open), encryptor.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            System.IO.FileStream swStreamWriter = new System.IO.FileStream(outputfilePath, FileMode.Create);
                            int data;
                            while ((data = cs.ReadByte()) != -1)
                            {
                                swStreamWriter.WriteByte((byte)data);
                            }
                            swStreamWriter.Dispose();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Blank or null input counts as valid, so the field is optional. Otherwise the text must
        /// parse as an absolute URI with a well-formed scheme name, so a host name without a scheme
        /// fails.
        /// </summary>
        public bool ValidateURL(string strURL)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(strURL))
                {
                    return true;
                }
                Uri uriResult;
                return Uri.TryCreate(strURL, UriKind.Absolute, out uriResult)
                    && Uri.CheckSchemeName(uriResult.Scheme.ToString());
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Blank or null input counts as valid. Otherwise there must be exactly four dot-separated
        /// parts, and each must parse as a byte (0–255), so a part of 256 or a three-part string
        /// fails. byte.TryParse also accepts leading zeros and surrounding spaces.
        /// </summary>
        public bool ValidateIPv4(string strIP)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(strIP))
                {
                    return true;
                }
                string[] splitValues = strIP.Split('.');
                if (splitValues.Length != 4)
                {
                    return false;
                }

                return splitValues.All(r => byte.TryParse(r, out byte tempForParsing));
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Spells a numeric string in words, with the fraction read digit by digit: "12.34" gives
        /// "Twelve point Three Four ", with a trailing space. Zero gives "Zero", and anything
        /// unparsable gives "".
        /// </summary>
        public string NumWordsWrapper(string value)
        {
            string final = "";

            try
            {
                double intPortion = 0;
                double decPortion = 0;
                double del = double.Parse(ReplaceComma(value));

                if (del == 0)
                    return "Zero";

                try
                {
                    // With no '.', strArray[1] throws, and the catch falls back to the whole
                    // comma-free value as the integer part with no fraction.
                    string[] strArray = value.Split('.');
                    intPortion = double.Parse(strArray[0]);
                    decPortion = double.Parse(strArray[1]);
                }
                catch
                {
                    intPortion = del;
                }

                final = NumWords(intPortion);

                if (decPortion > 0)
                {
                    if (final != "")
                        final += " point ";

                    // The fraction has been parsed as a number, so it is spelled from that
                    // number's digits, one word per digit; "2.30" gives "Two point Three Zero ".
                    char[] c = decPortion.ToString().ToCharArray();

                    for (int i = 0; i < c.Length; i++)
                    {
                        var dval = double.Parse(c[i].ToString());

                        if (dval == 0)
                        {
                            final += "Zero ";
                        }
                        else
                        {
                            final += NumWords(dval) + " ";
                        }
                    }
                }
            }
            catch
            {

            }

            return final;
        }

        /// <summary>
        /// Spells the integer part of n in words by recursion, with each group spelled by a nested
        /// call. A negative number gets a "Minus " prefix. Zero and any pure fraction give "". For
        /// example 234 gives "Two Hundred" then, with the remaining 34, " Thirty" and " Four",
        /// which makes "Two Hundred Thirty Four".
        /// </summary>
        public string NumWords(double n)
        {
            string[] numbersArr = new string[] { "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten",
            "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen"};
            string[] tensArr = new string[] { "Twenty", "Thirty", "Fourty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninty" };
            string[] suffixes = new string[] { "Thousand", "Million", "Billion", "Trillion", "Quadrillion", "Quintillion", "Sextillion", "Septillion",
            "Octillion", "Nonillion", "Decillion", "Undecillion", "Duodecillion", "Tredecillion", "Quattuordecillion",
            "Quindecillion", "Sexdecillion", "Septdecillion", "Octodecillion", "Novemdecillion", "Vigintillion"};

            string words = "";

            try
            {
                bool tens = false;

                if (n < 0)
                {
                    words += "Minus ";
                    n *= -1;
                }

                // The loop runs through the powers 10^66 down to 10^6 in steps of three, and
                // suffixes[i / 3 - 1] names each: i = 6 gives index 1, "Million". Thousands are
                // handled below, on their own.
                for (int i = (suffixes.Length + 1) * 3; i > 3; i -= 3)
                {
                    double d = Math.Pow(10, i);
                    if (n >= d)
                    {
                        // A group with a remainder below it gets a trailing ", " before the lower
                        // groups; an exact multiple gets none.
                        if (n % d > 0)
                        {
                            words += NumWords(Math.Floor(n / d)) + " " + suffixes[i / 3 - 1] + ", ";
                        }
                        else if (n % d == 0)
                        {
                            words += NumWords(Math.Floor(n / d)) + " " + suffixes[i / 3 - 1];
                        }
                        n %= d;
                    }
                }

                if (n >= 1000)
                {
                    if (n % 1000 > 0)
                    {
                        words += NumWords(Math.Floor(n / 1000)) + " Thousand, ";
                    }
                    else
                    {
                        words += NumWords(Math.Floor(n / 1000)) + " Thousand";
                    }

                    n = n % 1000;
                }

                if (0 <= n && n <= 999)
                {
                    if ((int)n / 100 > 0)
                    {
                        words += NumWords(Math.Floor(n / 100)) + " Hundred";
                        n %= 100;
                    }

                    // Only 20–99 go through tensArr, at index tens digit minus 2; 10–19 are not
                    // caught here, since 1 is not above 1, and fall through to numbersArr, so 15
                    // gives "Fifteen".
                    if ((int)n / 10 > 1)
                    {
                        if (words != "")
                        {
                            words += " ";
                        }

                        words += tensArr[(int)n / 10 - 2];
                        tens = true;
                        n = n % 10;
                    }

                    if (n < 20 && n > 0)
                    {
                        if (words != "" && tens == false)
                        {
                            words += " ";
                        }

                        // After a tens word the unit word gets its own leading space, because the
                        // separator check above is skipped when tens is true.
                        words += (tens ? " " + numbersArr[(int)n - 1] : numbersArr[(int)n - 1]);
                        n -= Math.Floor(n);
                    }
                }
            }
            catch
            {

            }

            return words;
        }

        /// <summary>
        /// Describes how long before strClientTime the record time was, such as "3 hours ago". Both
        /// strings are parsed with DateTime.Parse under the current culture, and any failure gives
        /// "".
        /// </summary>
        public string GetTimeStamp(string strRecordTime, string strClientTime)
        {
            string strOutput = "";
            try
            {
                int SECOND = 1;
                int MINUTE = 60 * SECOND;
                int HOUR = 60 * MINUTE;
                int DAY = 24 * HOUR;
                int MONTH = 30 * DAY;

                DateTime recordTime = DateTime.Parse(strRecordTime);
                DateTime clientTime = DateTime.Parse(strClientTime);

                TimeSpan ts = new TimeSpan(clientTime.Ticks - recordTime.Ticks);
                // The bucket is chosen by the absolute gap, while the printed figures come from
                // the components of the signed span.
                double delta = Math.Abs(ts.TotalSeconds);

                // Thresholds in seconds: under 60 seconds, under 120 "a minute ago", under 45
                // minutes, under 90 "an hour ago", under 24 hours, under 48 "yesterday", under 30
                // days, under 360 days by months of 30 days, and years beyond that.
                if (delta < 1 * MINUTE)
                {
                    strOutput = ts.Seconds == 1 ? "one second ago" : ts.Seconds + " seconds ago";

                }
                else if (delta < 2 * MINUTE)
                {
                    strOutput = "a minute ago";
                }
                else if (delta < 45 * MINUTE)
                {
                    strOutput = ts.Minutes + " minutes ago";
                }
                else if (delta < 90 * MINUTE)
                {
                    strOutput = "an hour ago";
                }
                else if (delta < 24 * HOUR)
                {
                    strOutput = ts.Hours + " hours ago";
                }
                else if (delta < 48 * HOUR)
                {
                    strOutput = "yesterday";
                }
                else if (delta < 30 * DAY)
                {
                    strOutput = ts.Days + " days ago";
                }
                else if (delta < 12 * MONTH)
                {
                    int months = Convert.ToInt32(Math.Floor((double)ts.Days / 30));
                    strOutput = months <= 1 ? "1 month ago" : months + " months ago";

                }
                else
                {
                    int years = Convert.ToInt32(Math.Floor((double)ts.Days / 365));
                    // Gaps of 360 to 364 days give 0 years here, which the <= 1 check still shows
                    // as "1 year ago".
                    strOutput = years <= 1 ? "1 year ago" : years + " years ago";
                }

            }
            catch (Exception ex)
            {

            }

            return strOutput;
        }

        /// <summary>
        /// Saves a value in SecureStorage, with null stored as "". The returned task is not
        /// awaited, so only exceptions thrown before it is returned reach the catch; in that case
        /// the value goes to Preferences under the same key.
        /// </summary>
        public void SaveLocalSecureData(string strKey, string strValue)
        {
            try
            {
                SecureStorage.SetAsync(strKey, strValue ?? string.Empty);
            }
            catch (Exception ex)
            {
                Preferences.Set(strKey, strValue);
            }
        }

        /// <summary>
        /// Reads a value saved by SaveLocalSecureData and returns it typed as Object. A missing key
        /// gives "", and if SecureStorage throws, the Preferences copy that the save fallback wrote
        /// is read instead.
        /// </summary>
        public async Task<Object> GetLocalSecureDataAsync(string strKey)
        {
            try
            {
                return await SecureStorage.GetAsync(strKey) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return Preferences.Get(strKey,string.Empty);
            }
        }

        /// <summary>
        /// Takes the characters from start up to but not including end. A negative end counts back
        /// from the end, so ("abcdef", 1, -1) gives end 5, length 4 and "bcde". start is not
        /// adjusted, and a bad range throws, since nothing here catches.
        /// </summary>
        public string Slice(string source, int start, int end)
        {
            if (end < 0)
            {
                end = source.Length + end;
            }
            int len = end - start;
            return source.Substring(start, len);
        }

        /// <summary>
        /// Gives the background for a selected approver frame: a blue on Android and white on every
        /// other platform.
        /// </summary>
        public Color GetApproverSelectedFrameBackgroundColor()
        {
            Color hl_backcolor;
            if (Device.RuntimePlatform == Device.Android)
            {
                hl_backcolor = Color.FromHex("#1565C0");
            }
            else
            {
                hl_backcolor = Color.White;
            }
            return hl_backcolor;

        }

        /// <summary>
        /// Downloads the whole response body into memory on the calling thread and blocks until it
        /// is done. The returned MemoryStream starts at position 0, and any network error is passed
        /// to the caller.
        /// </summary>
        public System.IO.Stream GetStreamFromUrl(string url)
        {
            byte[] imageData = null;

            using (var cli = new WebClient())
            {
                imageData = cli.DownloadData(url);
            }

            return new MemoryStream(imageData);

        }
        /// <summary>
        /// Gives, for each selected item in order, its position in BindableData after trimming, or
        /// -1 if it is absent. For example bindable ["A","B","C"] and selected [" C","X"] give [2,
        /// -1]. A null or empty selection gives an empty array.
        /// </summary>
        public int[] GetSelectedIndexes(List<string> BindableData, List<string> SelectedData)
        {
            int[] SelectedIndex = new int[0];
            try
            {
                if (SelectedData != null && SelectedData.Count > 0)
                {
                    SelectedIndex = new int[SelectedData.Count];
                    for (int i = 0; i < SelectedData?.Count; i++)
                    {
                        SelectedIndex[i] = BindableData.IndexOf(SelectedData[i].Trim());
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return SelectedIndex;
        }
        /// <summary>
        /// Maps a file extension, without its dot and compared in lowercase, onto an icon category
        /// such as "image", "pdf" or "code". An unknown extension or a null value gives "".
        /// "tar.gz" matches only when the caller passes that whole double extension.
        /// </summary>
        public string GetFileGeneric(string strFileExt)
        {
            String strFileType = "";
            try
            {
                switch (strFileExt.ToLower())
                {
                    case "jpg":
                    case "jpeg":
                    case "jpe":
                    case "jif":
                    case "jfif":
                    case "jfi":
                    case "png":
                    case "gif":
                    case "webp":
                    case "bmp":
                    case "dib":
                    case "svg":
                        strFileType = "image";
                        break;

                    case "aif":
                    case "cda":
                    case "mid":
                    case "midi":
                    case "mp3":
                    case "mpa":
                    case "ogg":
                    case "wav":
                    case "wma":
                    case "wpl":
                        strFileType = "audio";
                        break;

                    case "7z":
                    case "arj":
                    case "deb":
                    case "pkg":
                    case "rar":
                    case "rpm":
                    case "tar.gz":
                    case "z":
                    case "zip":
                        strFileType = "compressed";
                        break;

                    case "doc":
                    case "docx":
                        strFileType = "word";
                        break;

                    case "html":
                    case "htm":
                    case "asp":
                    case "aspx":
                    case "cer":
                    case "cgi":
                    case "css":
                    case "js":
                    case "jsp":
                    case "part":
                    case "php":
                    case "xhtml":
                    case "rss":
                    case "py":
                    case "c":
                    case "class":
                    case "cpp":
                    case "cs":
                    case "h":
                    case "java":
                    case "sh":
                    case "swift":
                        strFileType = "code";
                        break;

                    case "pdf":
                        strFileType = "pdf";
                        break;

                    case "xls":
                    case "xlsx":
                    case "ods":
                    case "xlr":
                        strFileType = "excel";
                        break;

                    case "ppt":
                    case "pptx":
                    case "key":
                    case "odp":
                    case "pps":
                        strFileType = "powerpoint";
                        break;

                    case "txt":
                        strFileType = "file";
                        break;

                    case "3g2":
                    case "3gp":
                    case "avi":
                    case "flv":
                    case "h264":
                    case "m4v":
                    case "mkv":
                    case "mov":
                    case "mp4":
                    case "mpg":
                    case "mpeg":
                    case "MPEG4":
                    case "rm":
                    case "swf":
                    case "vob":
                    case "wmv":
                        strFileType = "video";
                        break;
                    case "csv":
                        strFileType = "csv";
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {

            }
            return strFileType;


        }

        /// <summary>
        /// Runs an external sign-in for the given scheme and returns its token. On iOS 13 or later
        /// the "Apple" scheme uses the native Apple sign-in; every other case opens the web
        /// authenticator at WelbevikAuthenticationUrl plus the scheme name and waits for the app's
        /// callback.
        /// </summary>
        public async Task<string> WelbevikAuthenticator(string scheme)
        {
            try
            {
                WebAuthenticatorResult r = null;

                if (scheme.Equals("Apple") && DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major >= 13)
                    r = await AppleSignInAuthenticator.AuthenticateAsync();
                else
                    r = await WebAuthenticator.AuthenticateAsync(
                       new Uri(WelbevikAuthenticationUrl + scheme),
                       new Uri("welbevik://"));

                // The access token is preferred and the ID token is used when it is absent; if
                // neither is present the result is null, while a cancelled or failed sign-in gives
                // "" through the catch.
                var Token = r?.AccessToken ?? r?.IdToken;

                return Token;
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Builds the AP or US AppConfig from the matching constants, matched case-insensitively,
        /// and gives null for any other region or on error.
        /// </summary>
        public AppConfig SetRegionalInfo(string strRegion)
        {
            try
            {
                AppConfig Appconfig = null;

                //Store Region Information
                Preferences.Set("Region", strRegion);
                // The Region preference has already been written at this point, so even an
                // unrecognised value stays stored.
                if (strRegion.ToLower() == "ap")
                {
                    Appconfig = new AppConfig
                    {
                        BucketName = AP_BUCKET_NAME,
                        LiveAPIURL = AP_LiveAPIURL,
                        Region = "AP",
                        S3Path = AP_S3Path
                    };
                }
                else if (strRegion.ToLower() == "us")
                {
                    Appconfig = new AppConfig
                    {
                        BucketName = BUCKET_NAME,
                        LiveAPIURL = LiveAPIURL,
                        Region = "US",
                        S3Path = S3Path
                    };

                }

                return Appconfig;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Builds an S3 client for the configured ServiceURL with path-style addressing, and
        /// returns null on any failure, so callers must check for null.
        /// </summary>
        public AmazonS3Client ConfigureS3Client()
        {
            try
            {
                // Request signing uses APSouth1 only when App.Appconfig.Region is "ap", in any
                // case; otherwise, including when App.Appconfig is null, it uses USEast1.
                var endpoint = RegionEndpoint.USEast1;
                if (App.Appconfig?.Region.ToLower() == "ap")
                    endpoint = RegionEndpoint.APSouth1;


                SSTCryptographer sSTCryptographer = new SSTCryptographer();
                // The access key pair is stored encrypted in the config and is decrypted with
                // SSTCryptographer each time a client is built.
                var client = new AmazonS3Client(sSTCryptographer.Decrypt(ACCESS_KEY), sSTCryptographer.Decrypt(ACCESS_SECRET_KEY),
                    new AmazonS3Config { ServiceURL = S3ServiceURL, ForcePathStyle = true, AuthenticationRegion = endpoint.SystemName });
                return client;
            }
            catch (Exception ex)
            {
                // Any Error while configuring AWS S3 Client
                return null;
            }
        }

        /// <summary>
        /// Returns a 17-digit string from local time: year, month, day, hour on the 12-hour clock,
        /// minute, second and millisecond. Two calls within the same millisecond give the same
        /// string.
        /// </summary>
        public string Randomgeneration()
        {

            return DateTime.Now.ToString("yyyyMMddhhmmssfff");
        }
    }
}
