/*
 * On TextUpdated, fails a field marked IsRequired whose text is empty and sets IsValid, HasError
 * and ErrorText to match.
 */
using ZalriTix.CustomControls;
using ZalriTix.Helpers;
using System;
using XF.Material.Forms;
using Xamarin.Forms;

namespace ZalriTix.Behaviors
{
    public class MaterialRequireValidationBehavior : Behavior<ExtendedMaterialTextField>
    {
        protected override void OnAttachedTo(ExtendedMaterialTextField bindable)
        {
            bindable.TextUpdated += Bindable_TextUpdated;
            base.OnAttachedTo(bindable);
        }

        private void Bindable_TextUpdated(object sender, EventArgs e)
        {
            // Starts true, so fields that are not IsRequired always pass.
            bool isValid = true;
            ExtendedMaterialTextField txt = ((ExtendedMaterialTextField)sender);
            try
            {
                // Whitespace counts as content. Null Text throws and the catch treats it as
                // missing.
                if (txt.IsRequired) isValid = txt.Text.Length > 0;
            }
            catch (Exception ex)
            {
                isValid = false;
            }
            txt.IsValid = isValid;
            txt.HasError = !isValid;
            txt.ErrorText = "* Required";
        }

        protected override void OnDetachingFrom(ExtendedMaterialTextField bindable)
        {
            bindable.TextUpdated -= Bindable_TextUpdated;
            base.OnDetachingFrom(bindable);
        }
    }
}
