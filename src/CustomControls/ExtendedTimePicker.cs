/*
 * Extends the time picker with a nullable time, so a form can tell "no time chosen" apart from a
 * chosen midnight. It also carries the same form metadata and TextUpdated event as the other
 * extended controls, plus display settings for font, alignment, border and placeholder.
 * OnPropertyChanged keeps NullableTime and the base Time in step: a set NullableTime is copied
 * into Time, and a change to Time is copied back. When NullableTime is null, UpdateTime shows a
 * midnight fallback in Time and raises a flag so the fallback is not copied back.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    public class ExtendedTimePicker : TimePicker
    {
        /// <summary>
        /// Nothing in this class reads Font; it is only stored.
        /// </summary>
        public static readonly BindableProperty FontProperty = BindableProperty.Create(propertyName: "Font", returnType: typeof(Font), declaringType: typeof(ExtendedTimePicker), defaultValue: default(Font), defaultBindingMode: BindingMode.OneWay);
        public event EventHandler TextUpdated;
        public ExtendedTimePicker()
        {
            // The trigger is loss of focus rather than a time change, so TextUpdated fires once
            // per visit to the picker even when the time was left as it was.
            base.Unfocused += ExtendedTimePicker_Unfocused;
        }

        void ExtendedTimePicker_Unfocused(object sender, FocusEventArgs e)
        {
            TextUpdated?.Invoke(this, EventArgs.Empty);
        }

        private static readonly BindableProperty fieldIDProperty = BindableProperty.Create(
            propertyName: "FieldID",
            returnType: typeof(string),
            declaringType: typeof(ExtendedTimePicker),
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
            declaringType: typeof(ExtendedTimePicker),
            defaultValue: "");

        /// <summary>
        /// Component Field 
        /// </summary>
        public string FieldName
        {
            get { return (string)GetValue(fieldNameProperty); }
            set { SetValue(fieldNameProperty, value); }
        }

        private static readonly BindableProperty isValidProperty = BindableProperty.Create(
            propertyName: "IsValid",
            returnType: typeof(bool),
            declaringType: typeof(ExtendedTimePicker),
            defaultValue: true);

        /// <summary>
        /// Is Valid
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(isValidProperty); }
            set { SetValue(isValidProperty, value); }
        }

        private static readonly BindableProperty isRequiredProperty = BindableProperty.Create(
            propertyName: "IsRequired",
            returnType: typeof(bool),
            declaringType: typeof(ExtendedTimePicker),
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
            declaringType: typeof(ExtendedTimePicker),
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
        /// Only stored here; no code in this class compares anything with it.
        /// </summary>
        private static readonly BindableProperty compareControlProperty = BindableProperty.Create(
           propertyName: "CompareControl",
           returnType: typeof(string),
           declaringType: typeof(ExtendedTimePicker),
           defaultValue: "");


        public string CompareControl
        {
            get { return (string)GetValue(compareControlProperty); }
            set { SetValue(compareControlProperty, value); }
        }

        private static readonly BindableProperty valueChangeTriggeredIndexProperty = BindableProperty.Create(
            propertyName: "ValueChangeTriggeredIndex",
            returnType: typeof(string),
            declaringType: typeof(ExtendedTimePicker),
            defaultValue: "");

        public string ValueChangeTriggeredIndex
        {
            get { return (string)GetValue(valueChangeTriggeredIndexProperty); }
            set { SetValue(valueChangeTriggeredIndexProperty, value); }
        }


        private static readonly BindableProperty tableNoProperty = BindableProperty.Create(
            propertyName: "TableNo",
            returnType: typeof(string),
            declaringType: typeof(ExtendedTimePicker),
            defaultValue: "");

        public string TableNo
        {
            get { return (string)GetValue(tableNoProperty); }
            set { SetValue(tableNoProperty, value); }
        }

        public Font Font
        {
            get { return (Font)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        /// <summary>
        /// Two-way by default, so a bound value is updated when the user picks a time; the default
        /// of null means no time has been set.
        /// </summary>
        public static readonly BindableProperty NullableTimeProperty = BindableProperty.Create(
            propertyName: "NullableTime",
            returnType: typeof(TimeSpan?),
            declaringType: typeof(ExtendedTimePicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

        public TimeSpan? NullableTime
        {
            get { return (TimeSpan?)GetValue(NullableTimeProperty); }
            set
            {
                // A value of exactly minus one day is dropped, and so is a value equal to the
                // current one; the equality check is also what ends the loop with
                // OnPropertyChanged, which writes Time back into NullableTime.
                TimeSpan minValue = new TimeSpan(days: -1, hours: 0, minutes: 0, seconds: 0);
            
                if (value != NullableTime && value != minValue)
                {
                    SetValue(NullableTimeProperty, value);
                    // For a null value the change notification leaves Time alone, so this call is
                    // what replaces the old time with the fallback; for a non-null value it
                    // repeats the copy the notification already made.
                    UpdateTime();
                }
            }
        }

        public static readonly BindableProperty XAlignProperty = BindableProperty.Create("XAlign", typeof(TextAlignment), typeof(ExtendedTimePicker), TextAlignment.Start, BindingMode.OneWay);
        public TextAlignment XAlign
        {
            get { return (TextAlignment)GetValue(XAlignProperty); }
            set { SetValue(XAlignProperty, value); }
        }

        public static readonly BindableProperty HasBorderProperty = BindableProperty.Create("HasBorder", typeof(bool), typeof(ExtendedTimePicker), true, BindingMode.OneWay);
        public bool HasBorder
        {
            get { return (bool)GetValue(HasBorderProperty); }
            set { SetValue(HasBorderProperty, value); }
        }

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(ExtendedTimePicker), String.Empty, BindingMode.OneWay);
        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public static readonly BindableProperty PlaceholderTextColorProperty = BindableProperty.Create("PlaceholderTextColor", typeof(Color), typeof(ExtendedTimePicker), Color.Default, BindingMode.OneWay);
        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue(PlaceholderTextColorProperty); }
            set { SetValue(PlaceholderTextColorProperty, value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A new binding context may bring a different NullableTime, so Time is refreshed to
            // match it, or to the fallback when it is null.
            UpdateTime();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // When focus leaves, a Time change is reported even if Time did not change, so a user
            // who accepts the displayed fallback still gets it copied into NullableTime. Example:
            // NullableTime is null and Time shows 00:00; the user opens and closes the picker, and
            // the re-raised notice sets NullableTime to 00:00.
            if (propertyName == TimePicker.IsFocusedProperty.PropertyName && !IsFocused)
            {
                OnPropertyChanged(TimePicker.TimeProperty.PropertyName);
            }

            if (propertyName == TimePicker.TimeProperty.PropertyName)
            {
                // Any change to Time, other than the midnight fallback shown for a null value, fills
                // NullableTime, so it returns to null only through an explicit assignment.
                if (!applyingNullFallback)
                {
                    NullableTime = Time;
                }
            }

            if (propertyName == NullableTimeProperty.PropertyName)
            {
                if (NullableTime.HasValue)
                {
                    // A null value leaves the old Time in place here; UpdateTime is what swaps in
                    // the fallback for that case.
                    Time = NullableTime.Value;
                }
            }
        }

        /// <summary>
        /// True only while UpdateTime is assigning the fallback time.
        /// </summary>
        private bool applyingNullFallback;

        void UpdateTime()
        {
            if (NullableTime != null)
            {
                Time = (TimeSpan)NullableTime;
            }
            else
            {
                // The parsed date has a TimeOfDay of zero, and its string "00:00:00" is then
                // parsed with the picker's Format. If that parse fails, TryParseExact sets max to
                // default(DateTime), whose time of day is also zero, so either way timeSpan ends
                // up as midnight.
                DateTime time = DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture);
                TimeSpan timeSpan = time.TimeOfDay;
                DateTime max = DateTime.Now;
                DateTime.TryParseExact(timeSpan.ToString(), Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out max);
                timeSpan = max.TimeOfDay;


                // Set before the assignment so that the Time change notification, raised
                // synchronously during it, does not copy the fallback into NullableTime. The
                // finally block clears the flag even if the assignment throws.
                applyingNullFallback = true;
                try
                {
                    Time = timeSpan;
                }
                finally
                {
                    applyingNullFallback = false;
                }
            }
        }
    }
}
