/*
 * Extends the material button with the same bindable field properties that CustomPicker exposes,
 * using matching names and defaults. It raises TextUpdated whenever the button loses focus. The
 * properties have no change callbacks, so they only hold values for bindings and for code that
 * reads them back.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    public class ExtendedMaterialButton : XF.Material.Forms.UI.MaterialButton
    {
        public event EventHandler TextUpdated;
        /// <summary>
        /// Subscribing in the constructor means every instance reports loss of focus from creation
        /// onward.
        /// </summary>
        public ExtendedMaterialButton()
        {
            this.Unfocused += ExtendedUnfocused;
        }

        /// <summary>
        /// Turns each Unfocused event into TextUpdated, with this button as sender and empty
        /// arguments; the focus details in FocusEventArgs are not passed on.
        /// </summary>
        void ExtendedUnfocused(object sender, FocusEventArgs e)
        {
            TextUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each property is registered with TwoWay as its default binding mode, so a binding with
        /// no explicit Mode also writes changes back to its source.
        /// </summary>
        private static readonly BindableProperty tableNoProperty =
           BindableProperty.Create("TableNo", typeof(string), typeof(ExtendedMaterialButton), "",
               BindingMode.TwoWay, null, null, null);

        private static readonly BindableProperty valueChangeTriggeredIndexProperty =
           BindableProperty.Create("ValueChangeTriggeredIndex", typeof(string), typeof(ExtendedMaterialButton), "",
               BindingMode.TwoWay, null, null, null);

        private static readonly BindableProperty fieldDispNameProperty =
            BindableProperty.Create("FieldDispName", typeof(string), typeof(ExtendedMaterialButton), "",
                BindingMode.TwoWay, null, null, null);

        /// <summary>
        /// IsRequired defaults to false and IsValid to true, matching the defaults in CustomPicker.
        /// </summary>
        private static readonly BindableProperty isRequiredProperty =
            BindableProperty.Create("IsRequired", typeof(bool), typeof(ExtendedMaterialButton), false,
                BindingMode.TwoWay, null, null, null);

        private static readonly BindableProperty isValidProperty =
            BindableProperty.Create("IsValid", typeof(bool), typeof(ExtendedMaterialButton), true,
                BindingMode.TwoWay, null, null, null);

        private static readonly BindableProperty fieldIDProperty =
            BindableProperty.Create("FieldID", typeof(string), typeof(ExtendedMaterialButton), "",
                BindingMode.TwoWay, null, null, null);

        private static readonly BindableProperty fieldNameProperty =
           BindableProperty.Create("FieldName", typeof(string), typeof(ExtendedMaterialButton), "",
               BindingMode.TwoWay, null, null, null);

        /// <summary>
        /// These wrappers only call GetValue and SetValue. Change notification comes from SetValue
        /// itself, which raises it only when the stored value actually changes.
        /// </summary>
        public string TableNo
        {
            get
            {
                return (string)GetValue(tableNoProperty);
            }
            set
            {

                SetValue(tableNoProperty, value);
            }
        }

        public string ValueChangeTriggeredIndex
        {
            get
            {
                return (string)GetValue(valueChangeTriggeredIndexProperty);
            }
            set
            {

                SetValue(valueChangeTriggeredIndexProperty, value);
            }
        }

        public string FieldDispName
        {
            get
            {
                return (string)GetValue(fieldDispNameProperty);
            }
            set
            {

                SetValue(fieldDispNameProperty, value);
            }
        }

        public bool IsRequired
        {
            get
            {
                return (bool)GetValue(isRequiredProperty);
            }
            set
            {

                SetValue(isRequiredProperty, value);
            }
        }

        public bool IsValid
        {
            get
            {
                return (bool)GetValue(isValidProperty);
            }
            set
            {

                SetValue(isValidProperty, value);
            }
        }

        public string FieldID
        {
            get
            {
                return (string)GetValue(fieldIDProperty);
            }
            set
            {

                SetValue(fieldIDProperty, value);
            }
        }

        /// <summary>
        /// FieldName is stored separately from FieldDispName and FieldID, and this class never
        /// reads any of the three.
        /// </summary>
        public string FieldName
        {
            get
            {
                return (string)GetValue(fieldNameProperty);
            }
            set
            {

                SetValue(fieldNameProperty, value);
            }
        }

    }
}
