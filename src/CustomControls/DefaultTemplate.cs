/*
 * Declares an AbsoluteLayout subclass that adds no children, properties or behavior.
 */
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    public class DefaultTemplate : AbsoluteLayout
    {
        public DefaultTemplate()
        {

        }
    }
}
