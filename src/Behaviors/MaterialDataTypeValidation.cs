/*
 * Validates and normalises the text of an ExtendedMaterialTextField according to its DataType
 * string. While the user types, TextChanged checks each new text against a pattern chosen by
 * DataType and drops the last character when it fails. On TextUpdated, the decimal types are
 * parsed and rewritten to a fixed number of places through CommonFunctions.ConvertStringToDecimal,
 * and other types keep their text. Both handlers write IsValid, HasError and ErrorText on the same
 * field. OnAttachedTo subscribes both handlers and OnDetachingFrom removes them.
 */
using ZalriTix.CustomControls;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using XF.Material.Forms;
using ZalriTix.Helpers;
using Xamarin.Forms;

namespace ZalriTix.Behaviors
{
    public class MaterialDataTypeValidation : Behavior<ExtendedMaterialTextField>
    {
        /// <summary>
        /// Only the allowed characters are checked, not the shape of a number, so "-1,2-" passes.
        /// The star also lets an empty string match.
        /// </summary>
        const string integerRegex = @"^[0-9-,]*$"; 
        /// <summary>
        /// Like integerRegex but also allows dots, so "1.2.3" passes here. The real numeric check
        /// is decimal.TryParse in Bindable_TextUpdated.
        /// </summary>
        const string decimalRegex= @"^[0-9-,.]*$";       
        const string alphanNumRegex = @"^[a-zA-Z0-9]*$";        
        const string alphabetRegex = @"^[a-zA-Z]*$";        
        /// <summary>
        /// Letters, the listed symbols and spaces, in any order.
        /// </summary>
        const string alphabetSpecialCharRegex = @"^[A-Za-z!@#$*~ ]*$";
        const string numberSpecialCharRegex = @"^[0-9!@#$*~ ]*$";
        /// <summary>
        /// Matches dotted IPv4 with each octet from 0 to 255, and any partial address on the way to
        /// one, so input like "192." passes while typing.
        /// </summary>
        const string ipAddressRegex = @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){0,3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)?$";

        /// <summary>
        /// A shared helper that does the fixed-place decimal formatting in Bindable_TextUpdated.
        /// </summary>
        readonly CommonFunctions commFunction = new CommonFunctions();
        protected override void OnAttachedTo(ExtendedMaterialTextField bindable)
        {
            bindable.TextChanged += Bindable_TextChanged;
            bindable.TextUpdated += Bindable_TextUpdated;
            base.OnAttachedTo(bindable);
        }

        private void Bindable_TextUpdated(object sender, EventArgs e)
        {
            // Here isValid only means "text is non-empty"; null or empty text skips all the work
            // below.
            bool isValid = false;
            ExtendedMaterialTextField txt = ((ExtendedMaterialTextField)sender);
            try
            {
                if (txt.Text != null)
                    if (txt.Text.Length > 0) isValid = true;
                
                if (isValid)
                {
                    string dataType = txt.DataType;
                    int decimalPlaces = 2;
                    string value = "Invalid";

                    // DataType is compared in lower case here, while the TextChanged switch needs
                    // an exact match. A null DataType throws on ToLower and lands in the catch,
                    // which leaves the field marked valid.
                    if (dataType.ToLower() == "decimal 2 digits")
                        decimalPlaces = 2;
                    else if (dataType.ToLower() == "decimal 3 digits")
                        decimalPlaces = 3;
                    else if (dataType.ToLower() == "decimal 4 digits")
                        decimalPlaces = 4;
                    else if (dataType.ToLower() == "decimal 5 digits")
                        decimalPlaces = 5;
                    else
                        decimalPlaces = 0;

                    // NumberStyles.Any with "." as the separator also accepts signs and ","
                    // grouping, so "1,234.5" parses. For "decimal 3 digits" and "12.5", the helper
                    // is called with 3 places and the field's IsRoundoff flag.
                    if (decimalPlaces != 0)
                        value = decimal.TryParse(txt.Text, NumberStyles.Any, new NumberFormatInfo { NumberDecimalSeparator = "." }, out _)
                            ? commFunction.ConvertStringToDecimal(txt.Text, decimalPlaces, txt.IsRoundoff) : "Invalid";
                    else
                        value = txt.Text;

                    // "Invalid" marks decimal text that cannot be read as a number.
                    if (value == "Invalid")
                    {
                        // The text is left as typed and coloured red; it is not the Material error
                        // colour used by the other behaviors.
                        txt.TextColor = Color.Red;
                        txt.IsValid = false;
                        txt.HasError = true;
                        txt.ErrorText = "Invalid Input";
                    }
                    else
                    {
                        // The formatted value is written back. IsValid and HasError keep whatever
                        // TextChanged last set.
                        txt.TextColor = Color.Default;
                        txt.Text = value;
                    }
                }

            }
            catch (Exception ex)
            {
                // On an exception, the flags follow only whether the text was non-empty.
                txt.IsValid = isValid;
                txt.HasError = !isValid;
            }
        }

        private void Bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Starts true, so null or empty text counts as valid.
            bool isValid = true;

            try
            {
                var txt = (ExtendedMaterialTextField)sender;
                if (txt.Text != null)
                    if (txt.Text.Length > 0)
                    {
                        // The match is exact and case-sensitive; any unlisted DataType accepts all
                        // input.
                        switch (txt.DataType)
                        {
                            case "integer":
                                // If the 250 ms regex timeout is exceeded, it throws and the catch
                                // marks the field invalid.
                                isValid = Regex.IsMatch(e.NewTextValue, integerRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                                break;
                            case "alphanumeric":
                                isValid = Regex.IsMatch(e.NewTextValue, alphanNumRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                                break;
                            case "alphabet":
                                isValid = Regex.IsMatch(e.NewTextValue, alphabetRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                                break;
                            case "decimal 2 digits":
                            case "decimal 3 digits":
                            case "decimal 4 digits":
                            case "decimal 5 digits":
                                isValid = Regex.IsMatch(e.NewTextValue, decimalRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                                break;
                            case "alphabet+special character":
                                isValid = Regex.IsMatch(e.NewTextValue, alphabetSpecialCharRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                                break;
                            case "number+special character":
                                isValid = Regex.IsMatch(e.NewTextValue, numberSpecialCharRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                                break;
                            // ipAddressRegex accepts partial addresses, so a half-typed address is
                            // not trimmed.
                            case "ipaddress":
                                isValid = Regex.IsMatch(e.NewTextValue, ipAddressRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                                break;
                            default:
                                isValid = true;
                                break;
                        }

                        // Removes the last character of the new text. Setting Text raises
                        // TextChanged again, so trimming repeats until the text matches: on an
                        // integer field, a pasted "1a2" becomes "1a" and then "1".
                        if (!isValid) txt.Text = e.NewTextValue.Substring(0, e.NewTextValue.Length > 0 ? e.NewTextValue.Length - 1 : 0);
                    }

            }
            catch (Exception ex)
            {
                isValid = false;
            }

            ((ExtendedMaterialTextField)sender).IsValid = isValid;
            ((ExtendedMaterialTextField)sender).HasError = !isValid;
            ((ExtendedMaterialTextField)sender).ErrorText = "Invalid Input";
        }

        /// <summary>
        /// Unsubscribes the same two handlers added in OnAttachedTo.
        /// </summary>
        protected override void OnDetachingFrom(ExtendedMaterialTextField bindable)
        {
            bindable.TextChanged -= Bindable_TextChanged;
            bindable.TextUpdated -= Bindable_TextUpdated;
            base.OnDetachingFrom(bindable);
        }
    }
}
