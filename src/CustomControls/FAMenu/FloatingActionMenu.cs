/*
 * Builds a round main button at the bottom of its space with a hidden stack of menu entries above
 * it. Entries declared in XAML land in MenuItems, and each one added there is also put into the
 * menu stack. Tapping the main button runs MainButtonInternalCommand, which opens the menu only
 * while HasMenu is true and otherwise closes it. Each FloatingActionButtonMenuItem forwards its
 * bindable title, colour, image and command to one inner button.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZalriTix.CustomControls.FAMenu
{
    /// <summary>
    /// A floating button that, when it has a menu, shows or hides its menu items above it.
    /// MainButtonInternalCommand does the same toggle from code.
    /// </summary>
    [ContentProperty(nameof(MenuItems))]
    public class FloatingActionMenu : StackLayout
    {
        /// <summary>
        /// Added before the main button, so the open menu sits above it.
        /// </summary>
        private readonly StackLayout menu = new StackLayout { IsVisible = false };
        /// <summary>
        /// A 56 by 56 size with a corner radius of 28, half the side, draws the button as a circle.
        /// </summary>
        private readonly Button mainButton = new Button { Text = "+", CornerRadius = 28, WidthRequest = 56, HeightRequest = 56, TextColor = Color.White, HorizontalOptions = LayoutOptions.End };

        public ObservableCollection<FloatingActionButtonMenuItem> MenuItems { get; } = new ObservableCollection<FloatingActionButtonMenuItem>();
        public ICommand MainButtonInternalCommand { get; }

        /// <summary>
        /// Bindable property change callbacks do not run for the default value, so until this is
        /// set the button keeps its own background.
        /// </summary>
        public static readonly BindableProperty MainButtonBackgroundColorProperty = BindableProperty.Create(nameof(MainButtonBackgroundColor), typeof(Color), typeof(FloatingActionMenu), Color.Default,
            propertyChanged: (b, o, n) => ((FloatingActionMenu)b).mainButton.BackgroundColor = (Color)n);
        public Color MainButtonBackgroundColor { get => (Color)GetValue(MainButtonBackgroundColorProperty); set => SetValue(MainButtonBackgroundColorProperty, value); }

        /// <summary>
        /// Has no change callback: turning it off does not close a menu that is open; the next tap
        /// closes it.
        /// </summary>
        public static readonly BindableProperty HasMenuProperty = BindableProperty.Create(nameof(HasMenu), typeof(bool), typeof(FloatingActionMenu), false);
        public bool HasMenu { get => (bool)GetValue(HasMenuProperty); set => SetValue(HasMenuProperty, value); }

        /// <summary>
        /// Hides only the main button; an open menu stays visible.
        /// </summary>
        public static readonly BindableProperty IsButtonVisibleProperty = BindableProperty.Create(nameof(IsButtonVisible), typeof(bool), typeof(FloatingActionMenu), true,
            propertyChanged: (b, o, n) => ((FloatingActionMenu)b).mainButton.IsVisible = (bool)n);
        public bool IsButtonVisible { get => (bool)GetValue(IsButtonVisibleProperty); set => SetValue(IsButtonVisibleProperty, value); }

        public FloatingActionMenu()
        {
            // With HasMenu false the result is always false, so a tap only ever closes the menu;
            // with HasMenu true each tap flips the menu between shown and hidden.
            MainButtonInternalCommand = new Command(() => menu.IsVisible = HasMenu && !menu.IsVisible);
            mainButton.Command = MainButtonInternalCommand;
            MenuItems.CollectionChanged += (s, e) =>
            {
                // Only additions reach the menu stack; removing, replacing or clearing MenuItems
                // leaves the entries already shown. New items are cast to View, which each
                // FloatingActionButtonMenuItem is.
                if (e.Action == NotifyCollectionChangedAction.Add)
                    foreach (View item in e.NewItems)
                        menu.Children.Add(item);
            };
            VerticalOptions = LayoutOptions.End;
            Children.Add(menu);
            Children.Add(mainButton);
        }
    }

    /// <summary>
    /// One entry of a FloatingActionMenu: a button with the title and image that runs
    /// ButtonCommand when tapped.
    /// </summary>
    public class FloatingActionButtonMenuItem : ContentView
    {
        private readonly Button button = new Button { HorizontalOptions = LayoutOptions.End, TextColor = Color.White };

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(FloatingActionButtonMenuItem),
            propertyChanged: (b, o, n) => ((FloatingActionButtonMenuItem)b).button.Text = (string)n);
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public static readonly BindableProperty ButtonBackgroundColorProperty = BindableProperty.Create(nameof(ButtonBackgroundColor), typeof(Color), typeof(FloatingActionButtonMenuItem), Color.Default,
            propertyChanged: (b, o, n) => ((FloatingActionButtonMenuItem)b).button.BackgroundColor = (Color)n);
        public Color ButtonBackgroundColor { get => (Color)GetValue(ButtonBackgroundColorProperty); set => SetValue(ButtonBackgroundColorProperty, value); }

        public static readonly BindableProperty MenuImageSourceProperty = BindableProperty.Create(nameof(MenuImageSource), typeof(ImageSource), typeof(FloatingActionButtonMenuItem),
            propertyChanged: (b, o, n) => ((FloatingActionButtonMenuItem)b).button.ImageSource = (ImageSource)n);
        public ImageSource MenuImageSource { get => (ImageSource)GetValue(MenuImageSourceProperty); set => SetValue(MenuImageSourceProperty, value); }

        public static readonly BindableProperty ButtonCommandProperty = BindableProperty.Create(nameof(ButtonCommand), typeof(ICommand), typeof(FloatingActionButtonMenuItem),
            propertyChanged: (b, o, n) => ((FloatingActionButtonMenuItem)b).button.Command = (ICommand)n);
        public ICommand ButtonCommand { get => (ICommand)GetValue(ButtonCommandProperty); set => SetValue(ButtonCommandProperty, value); }

        public FloatingActionButtonMenuItem()
        {
            Content = button;
        }
    }
}
