/*
 * Exposes one read-write image source, held as a string.
 */
using Xamarin.Forms;

namespace ZalriTix.Interfaces
{
    public interface ITabProvider
    {
        string ImageSource
        {
            get; set;
        }
    }
}
