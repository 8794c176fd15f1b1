/*
 * Checks a text field against Config.EmailRegex, ignoring spaces and case, and sets the field's
 * error flag and message.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using ZalriTix.Helpers;
using XF.Material.Forms.UI;

namespace ZalriTix.TriggerAction
{
    // Email ID validation
    public class MaterialEmailValidationTrigger : TriggerAction<MaterialTextField>
    {
        protected override void Invoke(MaterialTextField sender)
        {
            try
            {
                var isValid = Regex.IsMatch(sender.Text.Replace(" ", ""), Config.EmailRegex,
                    RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));

                sender.HasError = !isValid;

                // Empty text also fails the match, so this message separates empty input from
                // malformed input; null text or a regex timeout throws earlier, and the catch
                // leaves the field unchanged.
                if (sender.Text.Length > 0)
                {
                    sender.ErrorText = "Invalid Email";
                }
                else
                {
                    sender.ErrorText = "* Required";
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
