/*
 * Restricts a plain MaterialTextField to letters, digits and underscores while typing.
 * Non-matching text is stripped of spaces and shortened by up to one character, and HasError
 * mirrors the result.
 */
using System;
using System.Text.RegularExpressions;
using XF.Material.Forms.UI;
using Xamarin.Forms;
namespace ZalriTix.Behaviors
{
    public class MaterialRoleNameValidation : Behavior<MaterialTextField>
    {
        /// <summary>
        /// Like the alphanumeric pattern elsewhere, but also allows underscores.
        /// </summary>
        const string alphanNumRegex = @"^[_a-zA-Z0-9]*$";
        protected override void OnAttachedTo(MaterialTextField bindable)
        {
            bindable.TextChanged += Bindable_TextChanged;            
            base.OnAttachedTo(bindable);
        }

        private void Bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool isValid;

            try
            {
                // Example: "ab!" fails, its stripped form "ab!" is cut to min(3, 2) = 2
                // characters, giving "ab". "ab c" becomes "abc", since the cap min(3, 3) keeps all
                // of it.
                isValid = Regex.IsMatch(e.NewTextValue, alphanNumRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));

                // Spaces are stripped before cutting, and the cut length is capped at the length
                // of the stripped text.
                if (!isValid) ((MaterialTextField)sender).Text = e.NewTextValue.Replace(" ", "").Substring(0, Math.Min(e.NewTextValue.Replace(" ", "").Length, e.NewTextValue.Length > 0 ? e.NewTextValue.Length - 1 : 0));
            }
            catch (Exception ex)
            {
                // An exception, such as a null NewTextValue, clears the error flag instead of
                // setting it.
                isValid = true;
            }
            ((MaterialTextField)sender).HasError = !isValid;
        }

        protected override void OnDetachingFrom(MaterialTextField bindable)
        {
            bindable.TextChanged -= Bindable_TextChanged;
            base.OnDetachingFrom(bindable);
        }        
    }
}
