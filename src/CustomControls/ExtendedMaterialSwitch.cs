/*
 * Extends a material switch so that forms can attach field metadata to it and hear when the user
 * acts on it. The constructor links the base control's Activated event to a private handler, which
 * raises TextUpdated with the switch as sender and no event data. Seven bindable properties hold
 * the field identifiers, table number, trigger index and the required and valid flags. Each is
 * backed by a private static BindableProperty with its own default, and the class stores these
 * values without reading them itself.
 */
using System;
using Xamarin.Forms;
using XF.Material.Forms.UI;

namespace ZalriTix.CustomControls
{
    public class ExtendedMaterialSwitch : MaterialSwitch
    {
        /// <summary>
        /// Raised on every Activated event from the base switch; listeners get EventArgs.Empty, so
        /// they must read the switch's state from the sender rather than from the arguments.
        /// </summary>
        public event EventHandler TextUpdated;
        public ExtendedMaterialSwitch()
        {
            // Subscribing in the constructor means every instance forwards activation from
            // creation on, with no separate setup call.
            Activated += ExtendedUnfocused;
        }

        /// <summary>
        /// The ToggledEventArgs are ignored; when nothing is subscribed the null-conditional call
        /// does nothing.
        /// </summary>
        private void ExtendedUnfocused(object sender, ToggledEventArgs e)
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
        /// Starts as true through its default, so a switch counts as valid until code sets it
        /// false.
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
        /// Static readonly fields are initialised before any instance exists, so the wrappers above
        /// can use them even though they are declared later; each propertyName repeats the name of
        /// the wrapper that reads it.
        /// </summary>
        private static readonly BindableProperty fieldIDProperty = BindableProperty.Create(propertyName: "FieldID", returnType: typeof(string), declaringType: typeof(ExtendedMaterialSwitch), defaultValue: "");
        private static readonly BindableProperty fieldNameProperty = BindableProperty.Create(propertyName: "FieldName", returnType: typeof(string), declaringType: typeof(ExtendedMaterialSwitch), defaultValue: "");
        private static readonly BindableProperty isValidProperty = BindableProperty.Create(propertyName: "IsValid", returnType: typeof(bool), declaringType: typeof(ExtendedMaterialSwitch), defaultValue: true);
        private static readonly BindableProperty isRequiredProperty = BindableProperty.Create(propertyName: "IsRequired", returnType: typeof(bool), declaringType: typeof(ExtendedMaterialSwitch), defaultValue: false);
        private static readonly BindableProperty fieldDispNameProperty = BindableProperty.Create(propertyName: "FieldDispName", returnType: typeof(string), declaringType: typeof(ExtendedMaterialSwitch), defaultValue: "");
        private static readonly BindableProperty valueChangeTriggeredIndexProperty = BindableProperty.Create(propertyName: "ValueChangeTriggeredIndex", returnType: typeof(string), declaringType: typeof(ExtendedMaterialSwitch), defaultValue: "");
        private static readonly BindableProperty tableNoProperty = BindableProperty.Create(propertyName: "TableNo", returnType: typeof(string), declaringType: typeof(ExtendedMaterialSwitch), defaultValue: "");

    }
}
