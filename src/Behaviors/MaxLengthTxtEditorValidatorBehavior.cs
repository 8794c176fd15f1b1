/*
 * Caps the length of an ExtendedEditor's text at the bindable MaxLength, cutting the text on every
 * TextChanged. The attached editor is held in a field between attach and detach.
 */
using ZalriTix.CustomControls;
using System;
using Xamarin.Forms;

namespace  ZalriTix.Behaviors
{
    public class MaxLengthTxtEditorValidatorBehavior : Behavior<ExtendedEditor>
    {
        /// <summary>
        /// Bindable so that MaxLength can be set from a binding. It defaults to 0 and is two-way.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
                  BindableProperty.Create("MaxLength", typeof(int), typeof(MaxLengthTxtEditorValidatorBehavior), 0, BindingMode.TwoWay);

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }       

        /// <summary>
        /// Replaced with the real editor in OnAttachedTo and set to null in OnDetachingFrom.
        /// </summary>
        ExtendedEditor ImgEditor = new ExtendedEditor();
        protected override void OnAttachedTo(ExtendedEditor bindable)
        {
            bindable.TextChanged += Bindable_TextChanged;
            ImgEditor = bindable;
            base.OnAttachedTo(bindable);
        }

        private void Bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Example: with MaxLength 5, "abcdef" becomes "abcde". Because the test is >=,
                // text of exactly MaxLength is reassigned unchanged. With the default 0, every
                // change cuts the text to empty. A negative MaxLength throws in Substring, and the
                // exception is swallowed.
                if (e.NewTextValue.Length >= MaxLength)
                    ImgEditor.Text = ((ExtendedEditor)sender).Text = e.NewTextValue.Substring(0, MaxLength);
            }
            catch (Exception ex)
            {

            }
        }

        protected override void OnDetachingFrom(ExtendedEditor bindable)
        {
            bindable.TextChanged -= Bindable_TextChanged;
            ImgEditor = null;
            base.OnDetachingFrom(bindable);
        }       
    }
}
