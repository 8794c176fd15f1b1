/*
 * On TextUpdated, normalises the field's text through CommonFunctions.ConvertToDecimalPoint using
 * its DataType. It then checks the number against the optional MinValue and MaxValue strings, with
 * both bounds inclusive. The normalised text is written back, the colour reflects the result, and
 * IsValid, HasError and ErrorText are set.
 */
using ZalriTix.CustomControls;
using ZalriTix.Helpers;
using System;
using XF.Material.Forms;
using Xamarin.Forms;

namespace ZalriTix.Behaviors
{
    public class MaterialMinMaxValidationBehavior : Behavior<ExtendedMaterialTextField>
    {
        readonly CommonFunctions commFunction = new CommonFunctions();
        protected override void OnAttachedTo(ExtendedMaterialTextField bindable)
        {
            bindable.TextUpdated += Bindable_TextUpdated;            
            base.OnAttachedTo(bindable);
        }

        private void Bindable_TextUpdated(object sender, EventArgs e)
        {
            // Starts false, so null or empty text ends invalid and gets the error colour.
            bool isValid = false;
            ExtendedMaterialTextField txt = ((ExtendedMaterialTextField)sender);
            try
            {
                if (txt.Text != null)
                {
                    if (txt.Text.Length > 0)
                    {
                        string dataType = txt.DataType;
                        // ConvertToDecimalPoint returns the literal "Invalid" for input it
                        // rejects; that value is checked on the next line.
                        string value = commFunction.ConvertToDecimalPoint(dataType, txt.Text, false);

                        // The red set here is replaced below by the Material error colour, because
                        // isValid is still false.
                        if (value == "Invalid") txt.TextColor = Color.Red;
                        else
                        {
                            // An empty string means that bound is absent. A null bound throws, and
                            // the catch marks the field invalid.
                            if (txt.MinValue.Length > 0 && txt.MaxValue.Length > 0)
                            {
                                double min = Convert.ToDouble(txt.MinValue);
                                double max = Convert.ToDouble(txt.MaxValue);

                                if (Convert.ToDouble(value) >= min && Convert.ToDouble(value) <= max) isValid = true;
                            }
                            else if (txt.MinValue.Length > 0 && txt.MaxValue.Length == 0)
                            {
                                double min = Convert.ToDouble(txt.MinValue);

                                // Example: MinValue "10", no MaxValue, value "5" gives 5 >= 10,
                                // which is false, so the field is invalid.
                                if (Convert.ToDouble(value) >= min) isValid = true;
                            }
                            else if (txt.MinValue.Length == 0 && txt.MaxValue.Length > 0)
                            {
                                double max = Convert.ToDouble(txt.MaxValue);

                                if (Convert.ToDouble(value) <= max) isValid = true;
                            }
                            else isValid = true;

                            // The normalised value is written back even when it is out of range.
                            txt.Text = value;
                        }
                    }
                }

                // This colour step is skipped if an exception was thrown earlier.
                if (isValid) txt.TextColor = Color.Default;
                else txt.TextColor = Material.GetResource<Color>("Material.Color.Error");
            }
            catch (Exception ex)
            {
                isValid = false;
            }
            txt.IsValid = isValid;
            txt.HasError = !isValid;
            txt.ErrorText = "Invalid Input";
        }

        protected override void OnDetachingFrom(ExtendedMaterialTextField bindable)
        {
            bindable.TextUpdated -= Bindable_TextUpdated;
            base.OnDetachingFrom(bindable);
        }
       
    }
}
