// Stands in for ProgressRingControl's ProgressRing: a progress bar with the ring's colours;
// AnimatedProgress moves Progress (no animation on a text screen).
using Xamarin.Forms;

namespace ProgressRingControl.Forms.Plugin
{
    public class ProgressRing : ProgressBar
    {
        public static readonly BindableProperty AnimatedProgressProperty = BindableProperty.Create("AnimatedProgress", typeof(double), typeof(ProgressRing), 0d,
            propertyChanged: (b, o, n) => ((ProgressRing)b).Progress = (double)n);
        public static readonly BindableProperty RingBaseColorProperty = BindableProperty.Create("RingBaseColor", typeof(Color), typeof(ProgressRing), Color.Default);
        public static readonly BindableProperty RingProgressColorProperty = BindableProperty.Create("RingProgressColor", typeof(Color), typeof(ProgressRing), Color.Default);
        public static readonly BindableProperty AnimationLengthProperty = BindableProperty.Create("AnimationLength", typeof(uint), typeof(ProgressRing), 0u);
    }
}
