/*
 * On TextUpdated, checks the field's text against Config.EmailRegex and colours it with the
 * Material error colour on a mismatch. It then removes spaces from the text and sets IsValid,
 * HasError and ErrorText.
 */
using ZalriTix.CustomControls;
using ZalriTix.Helpers;
using System;
using System.Text.RegularExpressions;
using XF.Material.Forms;
using Xamarin.Forms;

namespace ZalriTix.Behaviors
{
    public class MaterialEmailValidatorBehavior : Behavior<ExtendedMaterialTextField>
    {
        protected override void OnAttachedTo(ExtendedMaterialTextField bindable)
        {
            bindable.TextUpdated += HandleTextChanged;
            base.OnAttachedTo(bindable);
        }

        private void HandleTextChanged(object sender, EventArgs e)
        {
            bool isValid;
            ExtendedMaterialTextField leTxt = (ExtendedMaterialTextField)sender;
            try
            {
                // The match runs before spaces are removed, so the verdict is based on the text as
                // typed. Null text throws, and the catch marks it invalid.
                isValid = Regex.IsMatch(leTxt.Text, Config.EmailRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                leTxt.TextColor = isValid ? Color.Default : Material.GetResource<Color>("Material.Color.Error");
                leTxt.Text = leTxt.Text.Replace(" ", "");
            }
            catch (Exception ex)
            {
                isValid = false;
            }
            // The flags and the error text are written on every update, whether or not the text
            // matched.
            leTxt.IsValid = isValid;
            leTxt.HasError = !isValid;
            leTxt.ErrorText = "Invalid Email";
        }

        protected override void OnDetachingFrom(ExtendedMaterialTextField bindable)
        {
            bindable.TextUpdated -= HandleTextChanged;
            base.OnDetachingFrom(bindable);
        }

    }
}
