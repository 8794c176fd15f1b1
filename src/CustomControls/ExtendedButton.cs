/*
 * Extends the Xamarin.Forms button with per-instance bindable values and a TextUpdated event. Each
 * property wrapper reads and writes its private BindableProperty through GetValue and SetValue, so
 * values live in the control's bindable store and any binding on them flows both ways. The
 * constructor hooks the base Unfocused event once, and every loss of focus is re-raised as
 * TextUpdated with empty arguments, whatever the text did.
 */
using System;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    public class ExtendedButton : Button
    {
        private static readonly BindableProperty fieldIDProperty = BindableProperty.Create("FieldID", typeof(string), typeof(ExtendedButton), "", BindingMode.TwoWay);
        private static readonly BindableProperty fieldNameProperty = BindableProperty.Create("FieldName", typeof(string), typeof(ExtendedButton), "", BindingMode.TwoWay);
        /// <summary>
        /// A new button reports IsValid true and IsRequired false until something sets them; the
        /// string properties start as empty strings, not null.
        /// </summary>
        private static readonly BindableProperty isValidProperty = BindableProperty.Create("IsValid", typeof(bool), typeof(ExtendedButton), true, BindingMode.TwoWay);
        private static readonly BindableProperty isRequiredProperty = BindableProperty.Create("IsRequired", typeof(bool), typeof(ExtendedButton), false, BindingMode.TwoWay);
        private static readonly BindableProperty fieldDispNameProperty = BindableProperty.Create("FieldDispName", typeof(string), typeof(ExtendedButton), "", BindingMode.TwoWay);
        private static readonly BindableProperty valueChangeTriggeredIndexProperty = BindableProperty.Create("ValueChangeTriggeredIndex", typeof(string), typeof(ExtendedButton), "", BindingMode.TwoWay);
        private static readonly BindableProperty tableNoProperty = BindableProperty.Create("TableNo", typeof(string), typeof(ExtendedButton), "", BindingMode.TwoWay);

        public event EventHandler TextUpdated;

        public ExtendedButton()
        {
            // Subscribing here ties the handler to the instance's lifetime; nothing in this class
            // unsubscribes it.
            this.Unfocused += ExtendedUnfocused;
        }

        /// <summary>
        /// Fires TextUpdated even when the text did not change; the null check lets focus loss pass
        /// silently when no handler is attached.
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
