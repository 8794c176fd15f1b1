/*
 * Extends a material text field with bindable metadata for form handling and an event that fires
 * when the field loses focus. The constructor attaches a private handler to the inherited
 * Unfocused event. That handler raises TextUpdated with the field as sender and empty arguments,
 * so listeners react once editing ends rather than on each keystroke. Thirteen bindable properties
 * carry identifiers, display and table values, required and valid flags, min and max bounds, a
 * data type, and encryption and round-off settings. This class only stores them and applies none
 * of them itself.
 */
using System;
using Xamarin.Forms;
using XF.Material.Forms.UI;

namespace ZalriTix.CustomControls
{
    public class ExtendedMaterialTextField : MaterialTextField
    {
        /// <summary>
        /// Raised once per loss of focus whether or not the text changed, so a handler that must
        /// detect real edits has to compare values itself.
        /// </summary>
        public event EventHandler TextUpdated;
        public ExtendedMaterialTextField()
        {
            Unfocused += ExtendedUnfocused;
        }

        /// <summary>
        /// The FocusEventArgs are dropped; the null-conditional call skips raising when nothing is
        /// subscribed.
        /// </summary>
        private void ExtendedUnfocused(object sender, FocusEventArgs e)
        {
            TextUpdated?.Invoke(this, EventArgs.Empty);
        }

        public string TableNo
        {
            get => (string)GetValue(tableNoProperty);
            set => SetValue(tableNoProperty, value);
        }

        /// <summary>
        /// Defaults to false; nothing in this class reads it, so setting it has no effect on the
        /// displayed text here.
        /// </summary>
        public bool IsRoundoff
        {
            get => (bool)GetValue(IsRoundoffProperty);
            set => SetValue(IsRoundoffProperty, value);
        }


        /// <summary>
        /// Kept apart from the field's own text; this class neither fills it from the visible text
        /// nor writes it back.
        /// </summary>
        public string EncryptedText
        {
            get => (string)GetValue(EncryptedTextProperty);
            set  => SetValue(EncryptedTextProperty, value);
        }

        public bool IsEncrypt
        {
            get => (bool)GetValue(IsEncryptProperty);
            set => SetValue(IsEncryptProperty, value);
        }

        public string ValueChangeTriggeredIndex
        {
            get => (string)GetValue(valueChangeTriggeredIndexProperty);
            set => SetValue(valueChangeTriggeredIndexProperty, value);
        }

        /// <summary>
        /// MinValue and MaxValue are strings that default to empty, so any comparison must parse
        /// them and handle the empty default, since no parsing or range check happens here.
        /// </summary>
        public string MinValue
        {
            get => (string)GetValue(minValueProperty);
            set => SetValue(minValueProperty, value);
        }

        public string MaxValue
        {
            get => (string)GetValue(maxValueProperty);
            set => SetValue(maxValueProperty, value);
        }

        public string FieldDispName
        {
            get => (string)GetValue(fieldDispNameProperty);
            set => SetValue(fieldDispNameProperty, value);
        }

        /// <summary>
        /// The only string property whose default is not empty: it starts as "default".
        /// </summary>
        public string DataType
        {
            get => (string)GetValue(dataTypeProperty);
            set => SetValue(dataTypeProperty, value);
        }

        public bool IsRequired
        {
            get => (bool)GetValue(isRequiredProperty);
            set => SetValue(isRequiredProperty, value);
        }

        /// <summary>
        /// Defaults to true, so a field counts as valid until something marks it otherwise.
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
        /// Static readonly initialisers run before any instance is built, so declaring them after
        /// the wrappers is harmless; each propertyName repeats the name of the wrapper that reads
        /// it.
        /// </summary>
        private static readonly BindableProperty fieldIDProperty = BindableProperty.Create(propertyName: "FieldID", returnType: typeof(string), declaringType: typeof(ExtendedMaterialTextField), defaultValue: "");
        private static readonly BindableProperty fieldNameProperty = BindableProperty.Create(propertyName: "FieldName", returnType: typeof(string), declaringType: typeof(ExtendedMaterialTextField), defaultValue: "");
        private static readonly BindableProperty isValidProperty = BindableProperty.Create(propertyName: "IsValid", returnType: typeof(bool), declaringType: typeof(ExtendedMaterialTextField), defaultValue: true);
        private static readonly BindableProperty isRequiredProperty = BindableProperty.Create(propertyName: "IsRequired", returnType: typeof(bool), declaringType: typeof(ExtendedMaterialTextField), defaultValue: false);
        private static readonly BindableProperty dataTypeProperty = BindableProperty.Create(propertyName: "DataType", returnType: typeof(string), declaringType: typeof(ExtendedMaterialTextField), defaultValue: "default");
        private static readonly BindableProperty fieldDispNameProperty = BindableProperty.Create(propertyName: "FieldDispName", returnType: typeof(string), declaringType: typeof(ExtendedMaterialTextField), defaultValue: "");
        private static readonly BindableProperty minValueProperty = BindableProperty.Create(propertyName: "MinValue", returnType: typeof(string), declaringType: typeof(ExtendedMaterialTextField), defaultValue: "");
        private static readonly BindableProperty maxValueProperty = BindableProperty.Create(propertyName: "MaxValue", returnType: typeof(string), declaringType: typeof(ExtendedMaterialTextField), defaultValue: "");
        private static readonly BindableProperty valueChangeTriggeredIndexProperty = BindableProperty.Create(propertyName: "ValueChangeTriggeredIndex", returnType: typeof(string), declaringType: typeof(ExtendedMaterialTextField), defaultValue: "");
        private static readonly BindableProperty IsEncryptProperty = BindableProperty.Create(propertyName: "IsEncrypt", returnType: typeof(bool), declaringType: typeof(ExtendedMaterialTextField), defaultValue: false);
        private static readonly BindableProperty EncryptedTextProperty = BindableProperty.Create(propertyName: "EncryptedText", returnType: typeof(string), declaringType: typeof(ExtendedMaterialTextField), defaultValue: "");
        private static readonly BindableProperty IsRoundoffProperty = BindableProperty.Create(propertyName: "IsRoundoff", returnType: typeof(bool), declaringType: typeof(ExtendedMaterialTextField), defaultValue: false);
        private static readonly BindableProperty tableNoProperty = BindableProperty.Create(propertyName: "TableNo", returnType: typeof(string), declaringType: typeof(ExtendedMaterialTextField), defaultValue: "");
    }
}
