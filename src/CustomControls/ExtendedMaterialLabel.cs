/*
 * Extends the XF.Material MaterialLabel with the same per-field bindable values and TextUpdated
 * event that the extended button and entry carry. Each wrapper property stores its value through
 * GetValue and SetValue on a private TwoWay BindableProperty, with strings defaulting to empty,
 * IsValid to true and IsRequired to false. The constructor subscribes to the inherited Unfocused
 * event, and each loss of focus is re-raised as TextUpdated.
 */
using System;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    public class ExtendedMaterialLabel : XF.Material.Forms.UI.MaterialLabel
    {
        private static readonly BindableProperty fieldIDProperty = BindableProperty.Create("FieldID", typeof(string), typeof(ExtendedMaterialLabel), "", BindingMode.TwoWay);
        private static readonly BindableProperty fieldNameProperty = BindableProperty.Create("FieldName", typeof(string), typeof(ExtendedMaterialLabel), "", BindingMode.TwoWay);
        private static readonly BindableProperty isValidProperty = BindableProperty.Create("IsValid", typeof(bool), typeof(ExtendedMaterialLabel), true, BindingMode.TwoWay);
        private static readonly BindableProperty isRequiredProperty = BindableProperty.Create("IsRequired", typeof(bool), typeof(ExtendedMaterialLabel), false, BindingMode.TwoWay);
        private static readonly BindableProperty fieldDispNameProperty = BindableProperty.Create("FieldDispName", typeof(string), typeof(ExtendedMaterialLabel), "", BindingMode.TwoWay);
        private static readonly BindableProperty valueChangeTriggeredIndexProperty = BindableProperty.Create("ValueChangeTriggeredIndex", typeof(string), typeof(ExtendedMaterialLabel), "", BindingMode.TwoWay);
        /// <summary>
        /// Registering with typeof(ExtendedMaterialLabel) as owner gives this control type its own
        /// property definitions, separate from the identically named ones registered by the button
        /// and entry.
        /// </summary>
        private static readonly BindableProperty tableNoProperty = BindableProperty.Create("TableNo", typeof(string), typeof(ExtendedMaterialLabel), "", BindingMode.TwoWay);

        public event EventHandler TextUpdated;

        public ExtendedMaterialLabel()
        {
            this.Unfocused += ExtendedUnfocused;
        }

        /// <summary>
        /// Forwards focus loss with EventArgs.Empty and this label as sender; it does not check
        /// whether Text changed, and does nothing when no handler is attached.
        /// </summary>
        private void ExtendedUnfocused(object sender, FocusEventArgs e)
        {
            TextUpdated?.Invoke(this, EventArgs.Empty);
        }
        public string TableNo
        {
            get { return (string)GetValue(tableNoProperty); }
            set { SetValue(tableNoProperty, value); }
        }
        public string ValueChangeTriggeredIndex
        {
            get { return (string)GetValue(valueChangeTriggeredIndexProperty); }
            set { SetValue(valueChangeTriggeredIndexProperty, value); }
        }
        public string FieldDispName
        {
            get { return (string)GetValue(fieldDispNameProperty); }
            set { SetValue(fieldDispNameProperty, value); }
        }

        public bool IsRequired
        {
            get { return (bool)GetValue(isRequiredProperty); }
            set { SetValue(isRequiredProperty, value); }
        }
        public bool IsValid
        {
            get { return (bool)GetValue(isValidProperty); }
            set { SetValue(isValidProperty, value); }
        }
        public string FieldID
        {
            get { return (string)GetValue(fieldIDProperty); }
            set { SetValue(fieldIDProperty, value); }
        }

        public string FieldName
        {
            get { return (string)GetValue(fieldNameProperty); }
            set { SetValue(fieldNameProperty, value); }
        }
    }
}
