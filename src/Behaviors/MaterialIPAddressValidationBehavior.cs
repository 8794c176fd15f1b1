/*
 * On TextUpdated, marks the field valid only when CommonFunctions.ValidateIPv4 accepts its whole
 * text, and colours the text with the Material error colour otherwise. The text itself is never
 * changed.
 */
using System;
using ZalriTix.CustomControls;
using ZalriTix.Helpers;
using Xamarin.Forms;
using XF.Material.Forms;
namespace ZalriTix.Behaviors
{
    public class MaterialIPAddressValidationBehavior : Behavior<ExtendedMaterialTextField>
    {
        protected override void OnAttachedTo(ExtendedMaterialTextField bindable)
        {
            bindable.TextUpdated += Bindable_TextUpdated;
            base.OnAttachedTo(bindable);
        }

        private void Bindable_TextUpdated(object sender, EventArgs e)
        {
            // Starts false, so empty text ends up invalid without touching the colour.
            bool isValid = false;
            CommonFunctions CommFn = new CommonFunctions();
            ExtendedMaterialTextField txt = ((ExtendedMaterialTextField)sender);
            try
            {
                // Null Text throws here, and the catch marks the field invalid.
                if (txt.Text.Length > 0)
                {
                    // Unlike the character-level pattern in MaterialDataTypeValidation, this
                    // checks the finished text once editing is done.
                    isValid = CommFn.ValidateIPv4(txt.Text);
                    txt.TextColor = isValid ? Color.Default : Material.GetResource<Color>("Material.Color.Error");
                }
            }
            catch (Exception ex)
            {
                isValid = false;
            }
            txt.IsValid = isValid;
            txt.HasError = !isValid;
            txt.ErrorText = "Invalid IP Address";
        }

        protected override void OnDetachingFrom(ExtendedMaterialTextField bindable)
        {
            bindable.TextUpdated -= Bindable_TextUpdated;
            base.OnDetachingFrom(bindable);
        }
    }
}
