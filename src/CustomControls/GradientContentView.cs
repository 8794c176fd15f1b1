/*
 * Holds the settings for a two-colour gradient as one-way bindable properties on a content view: a
 * direction, a start colour and an end colour. With nothing set, they describe a vertical gradient
 * from white to black.
 */
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    /// <summary>
    /// Adds no layout or drawing of its own; it only carries the three gradient values alongside
    /// its content.
    /// </summary>
    public class GradientContentView : ContentView
    {

        /// <summary>
        /// <see cref="Orientation"/> Property.
        /// </summary>
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(
                "Orientation",
                typeof(GradientOrientation),
                typeof(GradientContentView),
                GradientOrientation.Vertical,
                BindingMode.OneWay);

        /// <summary>
        /// Gets or sets <see cref="Orientation"/>.
        /// </summary>
        public GradientOrientation Orientation
        {
            get { return (GradientOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// <see cref="StartColor"/> Property.
        /// </summary>
        public static readonly BindableProperty StartColorProperty =
            BindableProperty.Create(
                "StartColor",
                typeof(Color),
                typeof(GradientContentView),
                Color.White,
                BindingMode.OneWay);

        /// <summary>
        /// Gets or sets <see cref="StartColor"/>.
        /// </summary>
        public Color StartColor
        {
            get { return (Color)GetValue(StartColorProperty); }
            set { SetValue(StartColorProperty, value); }
        }

        /// <summary>
        /// <see cref="EndColor"/> Property.
        /// </summary>
        public static readonly BindableProperty EndColorProperty =
            BindableProperty.Create(
                "EndColor",
                typeof(Color),
                typeof(GradientContentView),
                Color.Black,
                BindingMode.OneWay);

        /// <summary>
        /// Gets or sets <see cref="EndColor"/>.
        /// </summary>
        public Color EndColor
        {
            // Setting either colour or the orientation only updates the stored value; nothing in
            // this class reacts to the change.
            get { return (Color)GetValue(EndColorProperty); }
            set { SetValue(EndColorProperty, value); }
        }

    }
}
