/*
 * Extends a signature pad view with form field metadata and an event raised when the pad loses
 * focus. The constructor subscribes a private handler to the inherited Unfocused event. That
 * handler raises TextUpdated with the pad as sender and no data, so listeners must read the
 * signature from the pad itself. Seven bindable properties hold the identifiers, table number,
 * trigger index and the required and valid flags. Their defaults are empty strings, false and
 * true.
 */
using System;
using SignaturePad.Forms;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    public class ExtendedSignaturePad : SignaturePadView
    {
        /// <summary>
        /// Raised only when the pad's Unfocused event fires; drawing strokes alone does not raise
        /// it.
        /// </summary>
        public event EventHandler TextUpdated;


        /// <summary>
        /// Declared before the constructor that subscribes it; the FocusEventArgs are ignored, and
        /// nothing happens when no listener is attached.
        /// </summary>
        private void ExtendedUnfocused(object sender, FocusEventArgs e)
        {
            TextUpdated?.Invoke(this, EventArgs.Empty);
        }

        public ExtendedSignaturePad()
        {
            Unfocused += ExtendedUnfocused;
        }

        public string TableNo
        {
            get => (string)GetValue(tableNoProperty);
            set => SetValue(tableNoProperty, value);
        }

        public string ValueChangeTriggeredIndex
        {
            get => (string)GetValue(valueChangeTriggeredIndexProperty);
            set => SetValue(valueChangeTriggeredIndexProperty, value);
        }

        public string FieldDispName
        {
            get => (string)GetValue(fieldDispNameProperty);
            set => SetValue(fieldDispNameProperty, value);
        }

        public bool IsRequired
        {
            get => (bool)GetValue(isRequiredProperty);
            set => SetValue(isRequiredProperty, value);
        }

        /// <summary>
        /// Defaults to true, so an untouched pad counts as valid until code sets otherwise.
        /// </summary>
        public bool IsValid
        {
            get => (bool)GetValue(isValidProperty);
            set => SetValue(isValidProperty, value);
        }

        public string FieldID
        {
            get => (string)GetValue(fieldIDProperty);
            set => SetValue(fieldIDProperty, value);
        }

        public string FieldName
        {
            get => (string)GetValue(fieldNameProperty);
            set => SetValue(fieldNameProperty, value);
        }

        /// <summary>
        /// Initialised once per type before any pad exists; each propertyName matches its wrapper,
        /// and these defaults are what the getters return before anything is set.
        /// </summary>
        private static readonly BindableProperty fieldIDProperty = BindableProperty.Create(propertyName: "FieldID", returnType: typeof(string), declaringType: typeof(ExtendedSignaturePad), defaultValue: "");
        private static readonly BindableProperty fieldNameProperty = BindableProperty.Create(propertyName: "FieldName", returnType: typeof(string), declaringType: typeof(ExtendedSignaturePad), defaultValue: "");
        private static readonly BindableProperty isValidProperty = BindableProperty.Create(propertyName: "IsValid", returnType: typeof(bool), declaringType: typeof(ExtendedSignaturePad), defaultValue: true);
        private static readonly BindableProperty isRequiredProperty = BindableProperty.Create(propertyName: "IsRequired", returnType: typeof(bool), declaringType: typeof(ExtendedSignaturePad), defaultValue: false);
        private static readonly BindableProperty fieldDispNameProperty = BindableProperty.Create(propertyName: "FieldDispName", returnType: typeof(string), declaringType: typeof(ExtendedSignaturePad), defaultValue: "");
        private static readonly BindableProperty valueChangeTriggeredIndexProperty = BindableProperty.Create(propertyName: "ValueChangeTriggeredIndex", returnType: typeof(string), declaringType: typeof(ExtendedSignaturePad), defaultValue: "");
        private static readonly BindableProperty tableNoProperty = BindableProperty.Create(propertyName: "TableNo", returnType: typeof(string), declaringType: typeof(ExtendedSignaturePad), defaultValue: "");

    }
}
