/*
 * A Xamarin.Forms Editor that measures itself again whenever its text changes and raises
 * TextUpdated each time it loses focus. The rest of the class registers bindable properties with
 * typed wrappers; beyond those accessors, nothing in this class reads them.
 */
using System;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    public class ExtendedEditor : Editor
    {
		/// <summary>
		/// Raised on every focus loss whether or not the text changed, so handlers should tolerate
		/// repeated calls with the same text.
		/// </summary>
		public event EventHandler TextUpdated;

		/// <summary>
		/// Forwards Unfocused as TextUpdated and drops the FocusEventArgs, so listeners read Text
		/// themselves.
		/// </summary>
		void ExtendedUnfocused(object sender, FocusEventArgs e)
		{
			TextUpdated?.Invoke(this, EventArgs.Empty);
		}

        public ExtendedEditor()
        {
            // Invalidating the measure on each text change lets the parent layout resize the
            // editor, so it can grow or shrink as lines are added or removed.
            TextChanged += (s, e) => { InvalidateMeasure(); };
            Unfocused += ExtendedUnfocused;
        }

        #region Properties
        /// <summary>
        /// Private registration with an empty-string default, the same default the other string
        /// descriptors use.
        /// </summary>
        static readonly BindableProperty fieldIDProperty = BindableProperty.Create(propertyName: "FieldID", returnType: typeof(string), declaringType: typeof(ExtendedEditor), defaultValue: "");

        public string TableNo
        {
            get { return (string)GetValue(tableNoProperty); }
            set { SetValue(tableNoProperty, value); }
        }

        /// <summary>
        /// Only stored; no rounding takes place in this class.
        /// </summary>
        public bool IsRoundoff
        {
            get { return (bool)GetValue(IsRoundoffProperty); }
            set { SetValue(IsRoundoffProperty, value); }
        }

        /// <summary>
        /// EncryptedText and IsEncrypt are only stored; this class does no encryption and never
        /// links either of them to Text.
        /// </summary>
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

        public bool IsPassword
        {
            get { return (bool)GetValue(IsPasswordProperty); }
            set { SetValue(IsPasswordProperty, value); }
        }

        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue(PlaceholderTextColorProperty); }
            set
            {
                SetValue(PlaceholderTextColorProperty, value);
                // SetValue already notifies when the value changes, so this extra call raises
                // PropertyChanged a second time, and raises it even when the same color is
                // assigned again. Values set through a binding go straight to SetValue and skip
                // this call.
                OnPropertyChanged("PlaceholderTextColor");
            }
        }

		public string ValueChangeTriggeredIndex
		{
			get { return (string)GetValue(valueChangeTriggeredIndexProperty); }
			set { SetValue(valueChangeTriggeredIndexProperty, value); }
		}

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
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

		/// <summary>
		/// Defaults to true through isValidProperty, so a new editor counts as valid until
		/// something sets it to false.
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
		#endregion Properties
		#region BindableProperties
		/// <summary>
		/// Defaults to gray, while PlaceholderTextColor defaults to Color.Default.
		/// </summary>
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(propertyName: "BorderColor", returnType: typeof(Color), declaringType: typeof(ExtendedEditor), defaultValue: Color.Gray, defaultBindingMode: BindingMode.OneWay);

        static readonly BindableProperty valueChangeTriggeredIndexProperty = BindableProperty.Create(propertyName: "ValueChangeTriggeredIndex", returnType: typeof(string), declaringType: typeof(ExtendedEditor), defaultValue: "");

        static readonly BindableProperty tableNoProperty = BindableProperty.Create(propertyName: "TableNo", returnType: typeof(string), declaringType: typeof(ExtendedEditor), defaultValue: "");

        public static readonly BindableProperty PlaceholderTextColorProperty = BindableProperty.Create(propertyName: "PlaceholderTextColor", returnType: typeof(Color), declaringType: typeof(ExtendedEditor), defaultValue: Color.Default, defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty IsPasswordProperty = BindableProperty.Create(propertyName: "IsPassword", returnType: typeof(bool), declaringType: typeof(ExtendedEditor), defaultValue: false, defaultBindingMode: BindingMode.OneWay);

        static readonly BindableProperty IsEncryptProperty = BindableProperty.Create(propertyName: "IsEncrypt", returnType: typeof(bool), declaringType: typeof(ExtendedEditor), defaultValue: false, defaultBindingMode: BindingMode.OneWay);

        static readonly BindableProperty EncryptedTextProperty = BindableProperty.Create(propertyName: "EncryptedText", returnType: typeof(string), declaringType: typeof(ExtendedEditor), defaultValue: "");

        static readonly BindableProperty IsRoundoffProperty = BindableProperty.Create(propertyName: "IsRoundoff", returnType: typeof(bool), declaringType: typeof(ExtendedEditor), defaultValue: false, defaultBindingMode: BindingMode.OneWay);

		static readonly BindableProperty fieldDispNameProperty = BindableProperty.Create(propertyName: "FieldDispName", returnType: typeof(string), declaringType: typeof(ExtendedEditor), defaultValue: "");

		static readonly BindableProperty isValidProperty = BindableProperty.Create(propertyName: "IsValid", returnType: typeof(bool), declaringType: typeof(ExtendedEditor), defaultValue: true);

		/// <summary>
		/// Not required by default; unlike the date picker's registration, this one leaves the
		/// binding mode at the library default.
		/// </summary>
		static readonly BindableProperty isRequiredProperty = BindableProperty.Create(propertyName: "IsRequired", returnType: typeof(bool), declaringType: typeof(ExtendedEditor), defaultValue: false);

		static readonly BindableProperty fieldNameProperty = BindableProperty.Create(propertyName: "FieldName", returnType: typeof(string), declaringType: typeof(ExtendedEditor), defaultValue: "");
		#endregion BindableProperties
	}
}
