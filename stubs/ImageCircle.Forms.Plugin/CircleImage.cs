// Stands in for the ImageCircle.Forms.Plugin package: the XAML declares its namespace only; the
// round image is a plain Image.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image { }
}
