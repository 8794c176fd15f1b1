/*
 * Extends the standard picker with the same field metadata as the other form controls and signals
 * when the chosen item changes. The constructor hooks the inherited SelectedIndexChanged event to
 * a private handler. That handler raises TextUpdated with the picker as sender and empty
 * arguments. Seven bindable properties store the identifiers, table number, trigger index and the
 * required and valid flags. Each is backed by a private static BindableProperty, and the class
 * never reads them itself.
 */
using System;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    public class ExtendedPicker : Picker
    {
        /// <summary>
        /// Fires once for each SelectedIndexChanged raised by the base picker; the new index is not
        /// passed, so handlers read SelectedIndex or SelectedItem from the sender.
        /// </summary>
        public event EventHandler TextUpdated;
        public ExtendedPicker()
        {            
            // Wiring this in the constructor means selections made right after creation already
            // reach TextUpdated.
            SelectedIndexChanged += ExtendedUnfocused;
        }

        private void ExtendedUnfocused(object sender, EventArgs e)
        {
            TextUpdated?.Invoke(this, EventArgs.Empty);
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
        /// Defaults to true, so an untouched picker counts as valid.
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
        /// Static initialisers run before any picker is created, so the wrappers above can use
        /// these fields despite their later position; the defaults here are what the getters return
        /// before anything is set.
        /// </summary>
        private static readonly BindableProperty fieldIDProperty = BindableProperty.Create(propertyName: "FieldID", returnType: typeof(string), declaringType: typeof(ExtendedPicker), defaultValue: "");
        private static readonly BindableProperty fieldNameProperty = BindableProperty.Create(propertyName: "FieldName", returnType: typeof(string), declaringType: typeof(ExtendedPicker), defaultValue: "");
        private static readonly BindableProperty isValidProperty = BindableProperty.Create(propertyName: "IsValid", returnType: typeof(bool), declaringType: typeof(ExtendedPicker), defaultValue: true);
        private static readonly BindableProperty isRequiredProperty = BindableProperty.Create(propertyName: "IsRequired", returnType: typeof(bool), declaringType: typeof(ExtendedPicker), defaultValue: false);
        private static readonly BindableProperty fieldDispNameProperty = BindableProperty.Create(propertyName: "FieldDispName", returnType: typeof(string), declaringType: typeof(ExtendedPicker), defaultValue: "");
        private static readonly BindableProperty valueChangeTriggeredIndexProperty = BindableProperty.Create(propertyName: "ValueChangeTriggeredIndex", returnType: typeof(string), declaringType: typeof(ExtendedPicker), defaultValue: "");
        private static readonly BindableProperty tableNoProperty = BindableProperty.Create(propertyName: "TableNo", returnType: typeof(string), declaringType: typeof(ExtendedPicker), defaultValue: "");
    }
}
