/*
 * A Xamarin.Forms DatePicker that can represent "no date" through the nullable NullableDate,
 * alongside the base Date, and raises TextUpdated when a date is selected. OnPropertyChanged keeps
 * the two values in step: a change to either one writes the other, and the equality check in the
 * NullableDate setter ends that loop. While NullableDate is null, Date is parked on the 01/01/1900
 * value parsed with Format. The setter refuses that value, so a parked Date never becomes a real
 * NullableDate. The other string and bool properties are only stored and nothing in this class
 * reads them.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
	public class ExtendedDatePicker : DatePicker
	{
		/// <summary>
		/// Raised after each DateSelected, so subscribers hear of a picked date without listening
		/// to the base event.
		/// </summary>
		public event EventHandler TextUpdated;

		public ExtendedDatePicker()
		{
			DateSelected += ExtendedUnfocused;
		}

        /// <summary>
        /// Forwards DateSelected as TextUpdated but drops the old and new dates in e, so listeners
        /// must read Date or NullableDate themselves.
        /// </summary>
        void ExtendedUnfocused(object sender, DateChangedEventArgs e)
        {
			TextUpdated?.Invoke(this, EventArgs.Empty);
        }
        #region Properties
        static readonly BindableProperty fieldIDProperty = BindableProperty.Create(propertyName: "FieldID", returnType: typeof(string), declaringType: typeof(ExtendedDatePicker), defaultValue: "");

		public string CompareControl
		{
			get { return (string)GetValue(compareControlProperty); }
			set { SetValue(compareControlProperty, value); }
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

		public Font Font
		{
			get { return (Font)GetValue(FontProperty); }
			set { SetValue(FontProperty, value); }
		}

		public DateTime? NullableDate
		{
			get { return (DateTime?)GetValue(NullableDateProperty); }
			set
			{
				// Skipping equal values ends the Date/NullableDate echo in OnPropertyChanged, and
				// skipping the 01/01/1900 value keeps the placeholder written by UpdateDate from
				// counting as a selection. Format must be able to parse that literal, or
				// ParseExact throws a FormatException on every set. Assigning null over a date is
				// accepted.
				if (value != NullableDate && value != DateTime.ParseExact("01/01/1900", Format, CultureInfo.InvariantCulture))
				{
					SetValue(NullableDateProperty, value);
					// Pushes the new value into Date at once, or parks Date on the placeholder
					// when null was assigned.
					UpdateDate();
				}
			}
		}

        public TextAlignment XAlign
        {
            get { return (TextAlignment)GetValue(XAlignProperty); }
            set { SetValue(XAlignProperty, value); }
        }

        public bool HasBorder
        {
            get { return (bool)GetValue(HasBorderProperty); }
            set { SetValue(HasBorderProperty, value); }
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue(PlaceholderTextColorProperty); }
            set { SetValue(PlaceholderTextColorProperty, value); }
        }
        #endregion Properties
        #region BindableProperties
        public static readonly BindableProperty FontProperty = BindableProperty.Create(propertyName: "Font", returnType: typeof(Font), declaringType: typeof(ExtendedDatePicker), defaultValue: default(Font), defaultBindingMode: BindingMode.TwoWay);
		/// <summary>
		/// OneWay by default, so the picker's own changes reach a bound source only if the binding
		/// asks for TwoWay.
		/// </summary>
		public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(propertyName: "NullableDate", returnType: typeof(DateTime?), declaringType: typeof(ExtendedDatePicker), defaultValue: null, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty XAlignProperty = BindableProperty.Create(propertyName: "XAlign", returnType: typeof(TextAlignment), declaringType: typeof(ExtendedDatePicker), defaultValue: TextAlignment.Start, defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty HasBorderProperty = BindableProperty.Create(propertyName: "HasBorder", returnType: typeof(bool), declaringType: typeof(ExtendedDatePicker), defaultValue: true, defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(propertyName: "Placeholder", returnType: typeof(string), declaringType: typeof(ExtendedDatePicker), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderTextColorProperty = BindableProperty.Create(propertyName: "PlaceholderTextColor", returnType: typeof(Color), declaringType: typeof(ExtendedDatePicker), defaultValue: Color.Default, defaultBindingMode: BindingMode.TwoWay);

        static readonly BindableProperty isValidProperty = BindableProperty.Create(propertyName: "IsValid", returnType: typeof(bool), declaringType: typeof(ExtendedDatePicker), defaultValue: true);

		static readonly BindableProperty isRequiredProperty = BindableProperty.Create(propertyName: "IsRequired", returnType: typeof(bool), declaringType: typeof(ExtendedDatePicker), defaultValue: false, defaultBindingMode: BindingMode.OneWay);

		static readonly BindableProperty fieldDispNameProperty = BindableProperty.Create(propertyName: "FieldDispName", returnType: typeof(string), declaringType: typeof(ExtendedDatePicker), defaultValue: "");

		static readonly BindableProperty compareControlProperty = BindableProperty.Create(propertyName: "CompareControl", returnType: typeof(string), declaringType: typeof(ExtendedDatePicker), defaultValue: "");

		static readonly BindableProperty valueChangeTriggeredIndexProperty = BindableProperty.Create(propertyName: "ValueChangeTriggeredIndex", returnType: typeof(string), declaringType: typeof(ExtendedDatePicker), defaultValue: "");

		static readonly BindableProperty tableNoProperty = BindableProperty.Create(propertyName: "TableNo", returnType: typeof(string), declaringType: typeof(ExtendedDatePicker), defaultValue: "");
		static readonly BindableProperty fieldNameProperty = BindableProperty.Create(propertyName: "FieldName", returnType: typeof(string), declaringType: typeof(ExtendedDatePicker), defaultValue: "");
		#endregion BindableProperties
		#region Overridden Members
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// A new binding context can bring a different NullableDate, so Date is derived from it
			// again.
			UpdateDate();
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == IsFocusedProperty.PropertyName)
			{
				// Opening an empty picker starts at today instead of the placeholder.
				if (IsFocused)
				{
					if (!NullableDate.HasValue)
						Date = DateTime.ParseExact(DateTime.Now.Date.ToString(Format, CultureInfo.InvariantCulture), Format, CultureInfo.InvariantCulture);
				}
				else
				{
					// On focus loss the Date branch runs again and copies the current Date into
					// NullableDate, even if no DateSelected fired; a parked placeholder is still
					// refused by the setter.
					OnPropertyChanged(DateProperty.PropertyName);
				}
			}

			if (propertyName == DateProperty.PropertyName)
			{
				// when value has been updated
				NullableDate = Date;
			}

			if (propertyName == NullableDateProperty.PropertyName)
			{
				// update the real date in the datepicker
				if (NullableDate.HasValue)
				{
					// Formatting and parsing with Format drops any part the format does not show;
					// with a day/month/year format, for example, a time of day becomes midnight. A
					// null NullableDate leaves Date as it is.
					Date = DateTime.ParseExact(NullableDate.Value.ToString(Format, CultureInfo.InvariantCulture), Format, CultureInfo.InvariantCulture);
				}
			}
		}
		#endregion Overridden Members
		#region Private Members
		/// <summary>
		/// The Date change made here re-enters OnPropertyChanged, where the setter ignores both an
		/// unchanged value and the placeholder.
		/// </summary>
		void UpdateDate()
		{
			if (NullableDate.HasValue)
			{
				Date = DateTime.ParseExact(NullableDate.Value.ToString(Format, CultureInfo.InvariantCulture), Format, CultureInfo.InvariantCulture);
			}
			else
			{
				Date = DateTime.ParseExact("01/01/1900", Format, CultureInfo.InvariantCulture);
			}
		}
		#endregion Private Members
	}
}
