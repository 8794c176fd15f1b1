/*
 * Extends Picker with eight extra bindable values that describe a form field: an identifier, a
 * name, a display name, a table number, a change-trigger index, required and valid flags, and a
 * text alignment. Each one is registered as a BindableProperty that binds two-way by default, so
 * changes made on either side of a binding reach the other side. Each CLR property is a plain
 * GetValue/SetValue wrapper with no validation or change callback. Nothing in this class reads
 * these values, so the picker's own behaviour does not depend on them.
 */
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    public class BindablePicker : Picker
    {
        /// <summary>
        /// Registered under nameof(TextAlign), so the registered name always matches the CLR
        /// property, and it defaults to TextAlignment.Start.
        /// </summary>
        private static readonly BindableProperty textAlignProperty =
            BindableProperty.Create(nameof(TextAlign),
                                    typeof(TextAlignment),
                                    typeof(BindablePicker),
                                    TextAlignment.Start,
                                    BindingMode.TwoWay);
        /// <summary>
        /// The string properties here default to an empty string rather than null, so a field that
        /// is never set reads back as empty text.
        /// </summary>
        private static readonly BindableProperty fieldIDProperty =
            BindableProperty.Create(nameof(FieldID),
                                    typeof(string),
                                    typeof(BindablePicker),
                                    "",
                                    BindingMode.TwoWay);
        private static readonly BindableProperty fieldNameProperty =
            BindableProperty.Create(nameof(FieldName),
                                    typeof(string),
                                    typeof(BindablePicker),
                                    "",
                                    BindingMode.TwoWay);
        /// <summary>
        /// IsValid and IsRequired both start as false, and because the mode is TwoWay a bound view
        /// model can both set these flags and receive them.
        /// </summary>
        private static readonly BindableProperty isValidProperty =
            BindableProperty.Create(nameof(IsValid),
                                    typeof(bool),
                                    typeof(BindablePicker),
                                    false,
                                    BindingMode.TwoWay);
        private static readonly BindableProperty isRequiredProperty =
            BindableProperty.Create(nameof(IsRequired),
                                    typeof(bool),
                                    typeof(BindablePicker),
                                    false,
                                    BindingMode.TwoWay);
        private static readonly BindableProperty fieldDispNameProperty =
            BindableProperty.Create(nameof(FieldDispName),
                                    typeof(string),
                                    typeof(BindablePicker),
                                    "",
                                    BindingMode.TwoWay);
        /// <summary>
        /// This value is typed as string, so a numeric value bound to it has to be supplied as
        /// text.
        /// </summary>
        private static readonly BindableProperty valueChangeTriggeredIndexProperty =
           BindableProperty.Create(nameof(ValueChangeTriggeredIndex),
                                    typeof(string),
                                    typeof(BindablePicker),
                                    "",
                                    BindingMode.TwoWay);
        private static readonly BindableProperty tableNoProperty =
          BindableProperty.Create(nameof(TableNo),
                                  typeof(string),
                                  typeof(BindablePicker),
                                  "",
                                  BindingMode.TwoWay);

        /// <summary>
        /// Every wrapper below reads and writes only through its BindableProperty, so a value set
        /// here and a value set through a binding are the same stored value.
        /// </summary>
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
        public TextAlignment TextAlign
        {
            get => (TextAlignment)GetValue(textAlignProperty);
            set => SetValue(textAlignProperty, value);
        }
    }
}
