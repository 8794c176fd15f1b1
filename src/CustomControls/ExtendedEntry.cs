/*
 * Extends the Xamarin.Forms entry with bindable display settings, per-field metadata and swipe
 * hooks. Display values such as font, alignment, border, placeholder colour and maximum length are
 * public OneWay properties; the field metadata, including validation flags, range strings, data
 * type and encryption values, is held in private TwoWay properties. Every wrapper just stores and
 * returns its value through GetValue and SetValue, and this class applies none of them to the text
 * itself. Losing focus raises TextUpdated, and OnLeftSwipe and OnRightSwipe forward a swipe to
 * whatever delegate is assigned.
 */
using ZalriTix.Helpers;
using System;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    public class ExtendedEntry : Entry
    {
        public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(Font), typeof(ExtendedEntry), default(Font), BindingMode.OneWay);
        public static readonly BindableProperty XAlignProperty = BindableProperty.Create("XAlign", typeof(TextAlignment), typeof(ExtendedEntry), TextAlignment.Start, BindingMode.OneWay);
        public static readonly BindableProperty HasBorderProperty = BindableProperty.Create("HasBorder", typeof(bool), typeof(ExtendedEntry), true, BindingMode.OneWay);
        public static readonly BindableProperty PlaceholderTextColorProperty = BindableProperty.Create("PlaceholderTextColor", typeof(Color), typeof(ExtendedEntry), Color.Default, BindingMode.OneWay);
        /// <summary>
        /// MaxLength defaults to int.MaxValue; nothing in this class compares Text with it, so any
        /// limit depends on code that reads the property.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create("MaxLength", typeof(int), typeof(ExtendedEntry), int.MaxValue, BindingMode.OneWay);
        private static readonly BindableProperty fieldIDProperty = BindableProperty.Create("FieldID", typeof(string), typeof(ExtendedEntry), "",BindingMode.TwoWay);
        private static readonly BindableProperty fieldNameProperty = BindableProperty.Create("FieldName", typeof(string), typeof(ExtendedEntry), "", BindingMode.TwoWay);
        private static readonly BindableProperty isValidProperty = BindableProperty.Create("IsValid", typeof(bool), typeof(ExtendedEntry), true, BindingMode.TwoWay);
        private static readonly BindableProperty isRequiredProperty = BindableProperty.Create("IsRequired", typeof(bool), typeof(ExtendedEntry), false, BindingMode.TwoWay);
        /// <summary>
        /// DataType defaults to the string "default" rather than empty, so checks on it see a
        /// non-empty value on an unconfigured entry.
        /// </summary>
        private static readonly BindableProperty dataTypeProperty = BindableProperty.Create("DataType", typeof(string), typeof(ExtendedEntry), "default", BindingMode.TwoWay);
        private static readonly BindableProperty fieldDispNameProperty = BindableProperty.Create("FieldDispName", typeof(string), typeof(ExtendedEntry), "", BindingMode.TwoWay);
        /// <summary>
        /// MinValue and MaxValue are kept as strings and start empty; nothing here parses them, so
        /// a reader must handle the empty and non-numeric cases itself.
        /// </summary>
        private static readonly BindableProperty minValueProperty = BindableProperty.Create("MinValue", typeof(string), typeof(ExtendedEntry), "", BindingMode.TwoWay);
        private static readonly BindableProperty maxValueProperty = BindableProperty.Create("MaxValue", typeof(string), typeof(ExtendedEntry), "", BindingMode.TwoWay);
        private static readonly BindableProperty valueChangeTriggeredIndexProperty = BindableProperty.Create("ValueChangeTriggeredIndex", typeof(string), typeof(ExtendedEntry), "", BindingMode.TwoWay);
        /// <summary>
        /// The default Color is built from the hex string once, when the type initialises, and that
        /// value is the starting BorderColor for every instance.
        /// </summary>
        private static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(ExtendedEntry), Color.FromHex("#ffffff"), BindingMode.TwoWay);
        /// <summary>
        /// IsEncrypt and EncryptedText are independent stores; setting one does not update the
        /// other or Text.
        /// </summary>
        private static readonly BindableProperty IsEncryptProperty = BindableProperty.Create("IsEncrypt", typeof(bool), typeof(ExtendedEntry), false, BindingMode.TwoWay);
        private static readonly BindableProperty EncryptedTextProperty = BindableProperty.Create("EncryptedText", typeof(string), typeof(ExtendedEntry), "", BindingMode.TwoWay);
        private static readonly BindableProperty IsRoundoffProperty = BindableProperty.Create("IsRoundoff", typeof(bool), typeof(ExtendedEntry), false, BindingMode.TwoWay);
        private static readonly BindableProperty tableNoProperty = BindableProperty.Create("TableNo", typeof(string), typeof(ExtendedEntry), "", BindingMode.TwoWay);

        public event EventHandler TextUpdated;

        public ExtendedEntry()
        {
            // This single subscription is what connects focus loss to TextUpdated for the entry's
            // lifetime.
            this.Unfocused += ExtendedUnfocused;
        }

        /// <summary>
        /// Runs on every loss of focus, changed text or not, and sends EventArgs.Empty, so
        /// subscribers must read Text from the sender.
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
        /// <summary>
        /// IsRoundoff is only a stored flag; no rounding happens in this class.
        /// </summary>
        public bool IsRoundoff
        {
            get { return (bool)GetValue(IsRoundoffProperty); }
            set { SetValue(IsRoundoffProperty, value); }
        }
        public string EncryptedText
        {
            get { return (string)GetValue(EncryptedTextProperty); }
            set { SetValue(EncryptedTextProperty, value); }
        }
        public bool IsEncrypt
        {
            get { return (bool)GetValue(IsEncryptProperty); }
            set { SetValue(IsEncryptProperty, value); }
        }
        public string ValueChangeTriggeredIndex
        {
            get { return (string)GetValue(valueChangeTriggeredIndexProperty); }
            set { SetValue(valueChangeTriggeredIndexProperty, value); }
        }
        public string MinValue
        {
            get { return (string)GetValue(minValueProperty); }
            set { SetValue(minValueProperty, value); }
        }
        public string MaxValue
        {
            get { return (string)GetValue(maxValueProperty); }
            set { SetValue(maxValueProperty, value); }
        }
        public string FieldDispName
        {
            get { return (string)GetValue(fieldDispNameProperty); }
            set { SetValue(fieldDispNameProperty, value); }
        }
        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
        public string DataType
        {
            get { return (string)GetValue(dataTypeProperty); }
            set { SetValue(dataTypeProperty, value); }
        }

        public bool IsRequired
        {
            get { return (bool)GetValue(isRequiredProperty); }
            set { SetValue(isRequiredProperty, value); }
        }
        /// <summary>
        /// A fresh entry reports IsValid true and IsRequired false until something sets them.
        /// </summary>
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

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public Font Font
        {
            get { return (Font)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        public TextAlignment XAlign
        {
            get { return (TextAlignment)(GetValue(XAlignProperty)); }
            set { SetValue(XAlignProperty, value); }
        }
        public bool HasBorder
        {
            get { return (bool)(GetValue(HasBorderProperty)); }
            set { SetValue(HasBorderProperty, value); }
        }
        public Color PlaceholderTextColor
        {
            get { return (Color)(GetValue(PlaceholderTextColorProperty)); }
            set { SetValue(PlaceholderTextColorProperty, value); }
        }

        /// <summary>
        /// These are plain public delegate fields, not events, so assigning with = replaces every
        /// earlier handler and outside code can also invoke or clear them.
        /// </summary>
        public EventHandler LeftSwipe;
        public EventHandler RightSwipe;

        /// <summary>
        /// Ignores the sender it receives and passes this entry instead, keeping e unchanged; with
        /// no handler assigned the call does nothing.
        /// </summary>
        public void OnLeftSwipe(object sender, EventArgs e)
        {
            LeftSwipe?.Invoke(this, e);
        }

        /// <summary>
        /// Mirrors OnLeftSwipe for the right-hand delegate.
        /// </summary>
        public void OnRightSwipe(object sender, EventArgs e)
        {
            RightSwipe?.Invoke(this, e);
        }
    }
}
