/*
 * Navigates to a Xamarin.Forms page or navigation page, or back.
 */
using Xamarin.Forms;

namespace ZalriTix.Interfaces
{
    public interface INavigationService
    {
        void NavigateToPage(Page targetpage);
        void NavigateToNavPage(Page targetpage);
        void NavigateBack();
    }
}
