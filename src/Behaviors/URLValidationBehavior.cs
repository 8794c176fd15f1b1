/*
 * On TextUpdated, checks an ExtendedEditor's text with CommonFunctions.ValidateURL. It colours the
 * text black or red, shows an alert on the current main page when the check fails, and stores the
 * result in IsValid.
 */
using ZalriTix.CustomControls;
using ZalriTix.Helpers;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZalriTix.Behaviors
{
    public class URLValidationBehavior : Behavior<ExtendedEditor>
    {
        protected override void OnAttachedTo(ExtendedEditor bindable)
        {
            bindable.TextUpdated += Bindable_TextUpdated;
            base.OnAttachedTo(bindable);
        }

        private void Bindable_TextUpdated(object sender, EventArgs e)
        {
            ExtendedEditor txt = ((ExtendedEditor)sender);
            bool isValid;
            try
            {
                CommonFunctions CommFn = new CommonFunctions();
                // ValidateURL decides validity; this behavior only reports its result.
                isValid = CommFn.ValidateURL(txt.Text);
                txt.TextColor = isValid ? Color.Black : Color.Red;

                if (!isValid)
                {                
                    // An alert is raised on every update that fails the check. The returned task
                    // is not awaited, so the handler does not wait for the user to dismiss it.
                    Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Welbevik",
                        "Make sure that the URL is in a valid format and should start with http:// or https:// ", "OK");
                }

            }
            catch (Exception ex)
            {
                isValid = false;
            }
            // Only IsValid is written here; no HasError or ErrorText exists on this path.
            txt.IsValid = isValid;
        }

        protected override void OnDetachingFrom(ExtendedEditor bindable)
        {
            bindable.TextUpdated -= Bindable_TextUpdated;
            base.OnDetachingFrom(bindable);
        }
    }
}
