/*
 * On every TextChanged, checks whether the new text parses as a double. It sets the error colour
 * and the IsValid, HasError and ErrorText flags on the field. Invalid text is left in place rather
 * than trimmed.
 */
using ZalriTix.CustomControls;
using System;
using XF.Material.Forms;
using Xamarin.Forms;

namespace ZalriTix.Behaviors
{
    public class MaterialNumberValidationBehavior : Behavior<ExtendedMaterialTextField>
    {
        protected override void OnAttachedTo(ExtendedMaterialTextField entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(ExtendedMaterialTextField entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // Starts true, so empty text is valid and its colour is left alone.
            bool isValid = true;
            try
            {
                // A null NewTextValue throws, and the catch marks the field invalid.
                if (args.NewTextValue.Length > 0)
                {
                    // double.TryParse uses the current culture, so whether "1,5" passes depends on
                    // the device's number settings.
                    isValid = double.TryParse(args.NewTextValue, out _);
                    ((ExtendedMaterialTextField)sender).TextColor = isValid ? Color.Default : Material.GetResource<Color>("Material.Color.Error");
                }
            }
            catch (Exception ex)
            {
                isValid = false;
            }
            ((ExtendedMaterialTextField)sender).IsValid = isValid;
            ((ExtendedMaterialTextField)sender).HasError = !isValid;
            ((ExtendedMaterialTextField)sender).ErrorText = "Invalid Number";
        }   
    }
}
