// Stands in for the XF.Material package's controls (XF.Material.Forms.UI) and its menu item model
// (XF.Material.Forms.Models): plain Xamarin.Forms views with the bindable properties and events the
// app and its XAML use.
using System;
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace XF.Material.Forms.UI
{
    static class BP
    {
        public static BindableProperty Of<TOwner, T>(string name, T def = default, BindingMode mode = BindingMode.OneWay,
            BindableProperty.BindingPropertyChangedDelegate changed = null)
            => BindableProperty.Create(name, typeof(T), typeof(TOwner), def, mode, propertyChanged: changed);
    }

    public enum MaterialButtonType { Elevated, Flat, Outlined, Text }

    public enum MaterialTextFieldInputType { Default, Plain, Text, Email, Numeric, Telephone, Password, Choice }

    // A shadow depth, resting or "resting,pressed" in XAML.
    [TypeConverter(typeof(MaterialElevationConverter))]
    public struct MaterialElevation
    {
        public int RestingElevation, PressedElevation;
        public MaterialElevation(int resting, int pressed) { RestingElevation = resting; PressedElevation = pressed; }
        public static implicit operator MaterialElevation(int value) => new MaterialElevation(value, value);
    }

    public class MaterialElevationConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var p = value.Split(',');
            return new MaterialElevation(int.Parse(p[0]), int.Parse(p[p.Length - 1]));
        }
    }

    public class ActivatedEventArgs : ToggledEventArgs
    {
        public ActivatedEventArgs(bool isActivated) : base(isActivated) { }
    }

    public class MaterialLabel : Label
    {
        public bool Disabled { get => !IsEnabled; set => IsEnabled = !value; }
    }

    public class MaterialIcon : Image { }

    public class MaterialButton : Button
    {
        public static readonly BindableProperty AllCapsProperty = BP.Of<MaterialButton, bool>("AllCaps", true);
        public static readonly BindableProperty ButtonTypeProperty = BP.Of<MaterialButton, MaterialButtonType>("ButtonType");
        public static readonly BindableProperty ElevationProperty = BP.Of<MaterialButton, MaterialElevation>("Elevation");
        public static readonly BindableProperty PressedBackgroundColorProperty = BP.Of<MaterialButton, Color>("PressedBackgroundColor", Color.Default);
        public bool AllCaps { get => (bool)GetValue(AllCapsProperty); set => SetValue(AllCapsProperty, value); }
        public MaterialButtonType ButtonType { get => (MaterialButtonType)GetValue(ButtonTypeProperty); set => SetValue(ButtonTypeProperty, value); }
        public MaterialElevation Elevation { get => (MaterialElevation)GetValue(ElevationProperty); set => SetValue(ElevationProperty, value); }
        public Color PressedBackgroundColor { get => (Color)GetValue(PressedBackgroundColorProperty); set => SetValue(PressedBackgroundColorProperty, value); }
    }

    public class MaterialCard : Frame
    {
        public static readonly BindableProperty ElevationProperty = BP.Of<MaterialCard, MaterialElevation>("Elevation");
        public MaterialElevation Elevation { get => (MaterialElevation)GetValue(ElevationProperty); set => SetValue(ElevationProperty, value); }
    }

    public class MaterialChip : ContentView
    {
        public static readonly BindableProperty TextProperty = BP.Of<MaterialChip, string>("Text");
        public static readonly BindableProperty TextColorProperty = BP.Of<MaterialChip, Color>("TextColor", Color.Default);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    }

    /// <summary>
    /// A bare View, so no switch is drawn and taps change nothing. IsActivated changes only when it
    /// is set in code or by a binding, and a change raises Activated. The package's switch is drawn
    /// and toggled by the user.
    /// </summary>
    public class MaterialSwitch : View
    {
        public static readonly BindableProperty IsActivatedProperty = BP.Of<MaterialSwitch, bool>("IsActivated", false, BindingMode.TwoWay,
            (b, o, n) => ((MaterialSwitch)b).Activated?.Invoke(b, new ActivatedEventArgs((bool)n)));
        public bool IsActivated { get => (bool)GetValue(IsActivatedProperty); set => SetValue(IsActivatedProperty, value); }
        public bool Disabled { get => !IsEnabled; set => IsEnabled = !value; }
        public event EventHandler<ActivatedEventArgs> Activated;
    }

    /// <summary>
    /// A bare View that draws no box and no text, and taps never toggle it. IsSelected changes only
    /// through code or a binding, while the package's checkbox is shown and toggled by the user.
    /// </summary>
    public class MaterialCheckbox : View
    {
        public static readonly BindableProperty IsSelectedProperty = BP.Of<MaterialCheckbox, bool>("IsSelected", false, BindingMode.TwoWay);
        public static readonly BindableProperty TextProperty = BP.Of<MaterialCheckbox, string>("Text");
        public static readonly BindableProperty FontFamilyProperty = BP.Of<MaterialCheckbox, string>("FontFamily");
        public static readonly BindableProperty FontSizeProperty = BP.Of<MaterialCheckbox, double>("FontSize", 14d);
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    }

    public class MaterialCheckBox : MaterialCheckbox { }

    /// <summary>
    /// A bare View that keeps only Choices. Nothing is shown and no choice can be picked, whereas
    /// the package's radio button group lets the user select one of its choices.
    /// </summary>
    public class MaterialRadioButtonGroup : View
    {
        public static readonly BindableProperty ChoicesProperty = BP.Of<MaterialRadioButtonGroup, IList>("Choices");
        public IList Choices { get => (IList)GetValue(ChoicesProperty); set => SetValue(ChoicesProperty, value); }
    }

    /// <summary>
    /// A bare View with no content, so nothing is shown and nothing can be typed into it. The
    /// package's text field wraps an entry that the user edits.
    /// </summary>
    public class MaterialTextField : View
    {
        public static readonly BindableProperty TextProperty = BP.Of<MaterialTextField, string>("Text", null, BindingMode.TwoWay,
            (b, o, n) => ((MaterialTextField)b).OnTextChanged((string)o, (string)n));
        public static readonly BindableProperty PlaceholderProperty = BP.Of<MaterialTextField, string>("Placeholder");
        public static readonly BindableProperty PlaceholderColorProperty = BP.Of<MaterialTextField, Color>("PlaceholderColor", Color.Default);
        public static readonly BindableProperty TextColorProperty = BP.Of<MaterialTextField, Color>("TextColor", Color.Default);
        public static readonly BindableProperty HasErrorProperty = BP.Of<MaterialTextField, bool>("HasError");
        public static readonly BindableProperty ErrorTextProperty = BP.Of<MaterialTextField, string>("ErrorText");
        public static readonly BindableProperty HelperTextProperty = BP.Of<MaterialTextField, string>("HelperText");
        public static readonly BindableProperty HelperTextColorProperty = BP.Of<MaterialTextField, Color>("HelperTextColor", Color.Default);
        public static readonly BindableProperty InputTypeProperty = BP.Of<MaterialTextField, MaterialTextFieldInputType>("InputType");
        public static readonly BindableProperty ChoicesProperty = BP.Of<MaterialTextField, IList>("Choices");
        public static readonly BindableProperty ChoicesBindingNameProperty = BP.Of<MaterialTextField, string>("ChoicesBindingName");
        public static readonly BindableProperty ChoicesResultBindingNameProperty = BP.Of<MaterialTextField, string>("ChoicesResultBindingName");
        public static readonly BindableProperty ReturnTypeProperty = BP.Of<MaterialTextField, ReturnType>("ReturnType");
        public static readonly BindableProperty ReturnCommandProperty = BP.Of<MaterialTextField, ICommand>("ReturnCommand");
        public static readonly BindableProperty FloatingPlaceholderColorProperty = BP.Of<MaterialTextField, Color>("FloatingPlaceholderColor", Color.Default);
        public static readonly BindableProperty FloatingPlaceholderEnabledProperty = BP.Of<MaterialTextField, bool>("FloatingPlaceholderEnabled", true);
        public static readonly BindableProperty UnderlineColorProperty = BP.Of<MaterialTextField, Color>("UnderlineColor", Color.Default);
        public static readonly BindableProperty AlwaysShowUnderlineProperty = BP.Of<MaterialTextField, bool>("AlwaysShowUnderline");
        public static readonly BindableProperty HorizontalPaddingProperty = BP.Of<MaterialTextField, double>("HorizontalPadding");
        public static readonly BindableProperty MaxLengthProperty = BP.Of<MaterialTextField, int>("MaxLength", int.MaxValue);
        public static readonly BindableProperty LeadingIconProperty = BP.Of<MaterialTextField, ImageSource>("LeadingIcon");
        public static readonly BindableProperty IsAutoCapitalizationEnabledProperty = BP.Of<MaterialTextField, bool>("IsAutoCapitalizationEnabled", true);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }
        public string HelperText { get => (string)GetValue(HelperTextProperty); set => SetValue(HelperTextProperty, value); }
        public Color HelperTextColor { get => (Color)GetValue(HelperTextColorProperty); set => SetValue(HelperTextColorProperty, value); }
        public MaterialTextFieldInputType InputType { get => (MaterialTextFieldInputType)GetValue(InputTypeProperty); set => SetValue(InputTypeProperty, value); }
        public IList Choices { get => (IList)GetValue(ChoicesProperty); set => SetValue(ChoicesProperty, value); }
        public string ChoicesBindingName { get => (string)GetValue(ChoicesBindingNameProperty); set => SetValue(ChoicesBindingNameProperty, value); }
        public string ChoicesResultBindingName { get => (string)GetValue(ChoicesResultBindingNameProperty); set => SetValue(ChoicesResultBindingNameProperty, value); }
        public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }
        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
        public Color FloatingPlaceholderColor { get => (Color)GetValue(FloatingPlaceholderColorProperty); set => SetValue(FloatingPlaceholderColorProperty, value); }
        public bool FloatingPlaceholderEnabled { get => (bool)GetValue(FloatingPlaceholderEnabledProperty); set => SetValue(FloatingPlaceholderEnabledProperty, value); }
        public Color UnderlineColor { get => (Color)GetValue(UnderlineColorProperty); set => SetValue(UnderlineColorProperty, value); }
        public bool AlwaysShowUnderline { get => (bool)GetValue(AlwaysShowUnderlineProperty); set => SetValue(AlwaysShowUnderlineProperty, value); }
        public double HorizontalPadding { get => (double)GetValue(HorizontalPaddingProperty); set => SetValue(HorizontalPaddingProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public ImageSource LeadingIcon { get => (ImageSource)GetValue(LeadingIconProperty); set => SetValue(LeadingIconProperty, value); }
        public bool IsAutoCapitalizationEnabled { get => (bool)GetValue(IsAutoCapitalizationEnabledProperty); set => SetValue(IsAutoCapitalizationEnabledProperty, value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<SelectedItemChangedEventArgs> ChoiceSelected;

        // A choice is shown as its ChoicesBindingName property, or as itself.
        string Display(object item) => ChoicesBindingName == null ? item?.ToString()
            : item?.GetType().GetProperty(ChoicesBindingName)?.GetValue(item)?.ToString();

        /// <summary>
        /// Here ChoiceSelected fires whenever Text comes to equal a choice's shown text, whether by
        /// code or binding, and only for the first matching choice. The package raises it after the
        /// user picks from the choice dialog it opens on tap.
        /// </summary>
        void OnTextChanged(string oldText, string newText)
        {
            TextChanged?.Invoke(this, new TextChangedEventArgs(oldText, newText));
            if (InputType != MaterialTextFieldInputType.Choice || Choices == null) return;
            for (int i = 0; i < Choices.Count; i++)
                if (Display(Choices[i]) == newText) { ChoiceSelected?.Invoke(this, new SelectedItemChangedEventArgs(Choices[i], i)); return; }
        }
    }
}

namespace XF.Material.Forms.Models
{
    public class MaterialMenuItem
    {
        public string Text { get; set; }
    }
}
