/*
 * Pushes and pops pages on the navigation of the last page in the main page's navigation stack.
 * Every method is async void, so callers cannot await completion and exceptions are not returned
 * to them. Only NavigateToPage pushes modally, and NavigateBack pops the modal stack, so the two
 * form a pair; the other methods push onto the regular stack.
 */
using ZalriTix.Views;
using System.Linq;

using Xamarin.Forms;

namespace ZalriTix.Helpers
{
    public class NavigationService : Interfaces.INavigationService
    {
        /// <summary>
        /// Navigates to specified Page/ModelPage
        /// </summary>
        /// <param name="targetpage">Page</param>
        public async void NavigateToPage(Page targetpage)
        {
            await GetCurrentPage().Navigation.PushModalAsync(targetpage);
        }

        /// <summary>
        /// Navigates to Page specified with parameter
        /// </summary>
        /// <param name="targetpage">Page</param>
        public async void NavigateToNavPage(Page targetpage)
        {
            // Animated push. NavigateToRecDetailsPage below performs the same push using the
            // default animation setting.
            await GetCurrentPage().Navigation.PushAsync(targetpage, true);
        }



        public async void NavigateToRecDetailsPage(Page targetpage)
        {
            await GetCurrentPage().Navigation.PushAsync(targetpage);
        }


        public async void NavigateBack()
        {
            await GetCurrentPage().Navigation.PopModalAsync();
        }

        public async void NavigateToRecordDetails()
        {
            // Builds a new RecordDetails page on every call, so repeated calls stack separate
            // instances.
            await GetCurrentPage().Navigation.PushAsync((new RecordDetails()));
        }

        #region private methods

        /// <summary>
        /// LastOrDefault returns null when the main page's stack is empty.
        /// </summary>
        private Page GetCurrentPage()
        {
            return Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
        }

        #endregion
    }
}
