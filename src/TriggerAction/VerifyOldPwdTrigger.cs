/*
 * Compares a field's text with the value SecureStorage holds under "Password" and flags any
 * mismatch.
 */
using System;
using Xamarin.Forms;
using ZalriTix.Helpers;
using XF.Material.Forms.UI;
using Xamarin.Essentials;

namespace ZalriTix.TriggerAction
{
    // Verify Old password
    public class VerifyOldPwdTrigger: TriggerAction<MaterialTextField>
    {
        protected override async void Invoke(MaterialTextField sender)
        {
            bool hasError = false;
            MaterialTextField materialField = sender;
            try
            {
                // A missing stored value becomes empty text, so with nothing stored, any non-empty
                // entry is flagged; null field text is never flagged.
                string strStoredPwd = await SecureStorage.GetAsync("Password") ?? string.Empty;

                if (materialField.Text != null && materialField.Text != strStoredPwd)
                {
                    hasError = true;
                    materialField.ErrorText = "Not a valid current Password";
                }
            }
            catch (Exception)
            {
                // A failed storage read clears the error instead of flagging it.
                hasError = false;
            }
            
            materialField.HasError = hasError;
        }
    }
}
