// Stands in for the Rg.Plugins.Popup package: a popup page is a ContentPage pushed modally on the
// main page's navigation; the animation only holds the values the XAML sets.
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Animations.Base;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// Only stored here, so nothing closes the page on a background tap, as Rg.Plugins.Popup
        /// does while this is true.
        /// </summary>
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(BaseAnimation), typeof(PopupPage));
        public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        public BaseAnimation Animation { get => (BaseAnimation)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public Task PushAsync(PopupPage page, bool animate = true)
            => Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.Navigation.PushModalAsync(page, animate));

        /// <summary>
        /// Pops whatever modal page is on top, popup or not, while Rg.Plugins.Popup pops only from
        /// its own popup stack.
        /// </summary>
        public Task PopAsync(bool animate = true)
            => Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.Navigation.PopModalAsync(animate));
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);
        public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);
    }
}

namespace Rg.Plugins.Popup.Animations.Base
{
    public abstract class BaseAnimation
    {
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions { Center }

    public class ScaleAnimation : BaseAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
    }
}
