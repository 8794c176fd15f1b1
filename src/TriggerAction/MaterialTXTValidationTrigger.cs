/*
 * Flags a text field as in error when its text is null or empty, and clears the flag otherwise.
 */
using System;
using Xamarin.Forms;
using ZalriTix.Helpers;
using XF.Material.Forms.UI;

namespace ZalriTix.TriggerAction
{
    // Validation Required.
    public class MaterialTXTValidationTrigger : TriggerAction<MaterialTextField>
    {
        protected override void Invoke(MaterialTextField sender)
        {
            bool hasError = true;

            MaterialTextField materialField = sender;
            
            try
            {
                if (materialField.Text != null)
                {
                    if (materialField.Text.Length > 0)
                    {
                        hasError = false;
                    }
                }
            }
            catch (Exception)
            {
                // If anything throws, the field is treated as valid rather than flagged.
                hasError = false;
            }

            materialField.HasError = hasError;
        }
    }
}
