/*
 * Subclasses Frame without adding state or behaviour; the empty constructor changes nothing.
 */
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    public class ExtendedFrame : Frame
    {
        public ExtendedFrame()
        {
          
        }
    }
}
