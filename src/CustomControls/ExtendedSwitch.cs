/*
 * Wraps the platform switch so that each toggle raises TextUpdated, the same change event that the
 * extended time picker raises on losing focus. It also attaches form metadata to the control as
 * bindable properties: an identifier, a name, a display name, validity and required flags, a
 * trigger index and a table number. Nothing inside the class reads these values. They travel with
 * the control, so a handler that receives TextUpdated can use the sender to learn which field
 * changed and how to treat it.
 */
using System;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    public class ExtendedSwitch : Switch
    {
        /// <summary>
        /// Raised after every toggle with empty event args, so handlers read the new state from
        /// IsToggled on the sender.
        /// </summary>
        public event EventHandler TextUpdated;
        public ExtendedSwitch()
        {
            // Subscribing here means every instance forwards its toggles without any caller having
            // to wire them up.
            Toggled += ExtendedUnfocused;
        }

        void ExtendedUnfocused(object sender, ToggledEventArgs e)
        {
            TextUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// An unset identifier reads as an empty string rather than null, and the same holds for
        /// the other string properties below.
        /// </summary>
        private static readonly BindableProperty fieldIDProperty = BindableProperty.Create(
            propertyName: "FieldID",
            returnType: typeof(string),
            declaringType: typeof(ExtendedSwitch),
            defaultValue: "");

        /// <summary>
        /// Component Field 
        /// </summary>
        public string FieldID
        {
            get { return (string)GetValue(fieldIDProperty); }
            set { SetValue(fieldIDProperty, value); }
        }

        private static readonly BindableProperty fieldNameProperty = BindableProperty.Create(
            propertyName: "FieldName",
            returnType: typeof(string),
            declaringType: typeof(ExtendedSwitch),
            defaultValue: "");

        /// <summary>
        /// Component Field 
        /// </summary>
        public string FieldName
        {
            get { return (string)GetValue(fieldNameProperty); }
            set { SetValue(fieldNameProperty, value); }
        }

        /// <summary>
        /// Starts true, so a switch counts as valid until something sets it to false.
        /// </summary>
        private static readonly BindableProperty isValidProperty = BindableProperty.Create(
            propertyName: "IsValid",
            returnType: typeof(bool),
            declaringType: typeof(ExtendedSwitch),
            defaultValue: true);

        /// <summary>
        /// Is Valid
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(isValidProperty); }
            set { SetValue(isValidProperty, value); }
        }

        /// <summary>
        /// Starts false, so the switch is optional unless it is marked otherwise.
        /// </summary>
        private static readonly BindableProperty isRequiredProperty = BindableProperty.Create(
            propertyName: "IsRequired",
            returnType: typeof(bool),
            declaringType: typeof(ExtendedSwitch),
            defaultValue: false);

        /// <summary>
        /// Is Required
        /// </summary>
        public bool IsRequired
        {
            get { return (bool)GetValue(isRequiredProperty); }
            set { SetValue(isRequiredProperty, value); }
        }

        private static readonly BindableProperty fieldDispNameProperty = BindableProperty.Create(
            propertyName: "FieldDispName",
            returnType: typeof(string),
            declaringType: typeof(ExtendedSwitch),
            defaultValue: "");

        /// <summary>
        /// Component Field Display Name
        /// </summary>
        public string FieldDispName
        {
            get { return (string)GetValue(fieldDispNameProperty); }
            set { SetValue(fieldDispNameProperty, value); }
        }

        /// <summary>
        /// Held as a string rather than a number, so an unset index reads as an empty string.
        /// </summary>
        private static readonly BindableProperty valueChangeTriggeredIndexProperty = BindableProperty.Create(
            propertyName: "ValueChangeTriggeredIndex",
            returnType: typeof(string),
            declaringType: typeof(ExtendedSwitch),
            defaultValue: "");


        public string ValueChangeTriggeredIndex
        {
            get { return (string)GetValue(valueChangeTriggeredIndexProperty); }
            set { SetValue(valueChangeTriggeredIndexProperty, value); }
        }


        private static readonly BindableProperty tableNoProperty = BindableProperty.Create(
            propertyName: "TableNo",
            returnType: typeof(string),
            declaringType: typeof(ExtendedSwitch),
            defaultValue: "");


        public string TableNo
        {
            get { return (string)GetValue(tableNoProperty); }
            set { SetValue(tableNoProperty, value); }
        }
    }
}
