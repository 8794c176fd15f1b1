/*
 * Shows the user list: each time the page appears it runs the view model's list command and plays
 * a scale-in animation. Tapping a row opens that user's detail page. The add button either toggles
 * the floating menu or runs the add-user command, depending on stored sign-in preferences. The
 * view model is created once in the constructor and used as the binding context.
 */
using ZalriTix.Converters;
using ZalriTix.CustomControls.FAMenu;
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static System.Net.Mime.MediaTypeNames;
using Application = Xamarin.Forms.Application;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewUsersList : ContentPage
    {
        readonly UsersListViewModel viewModel;
        readonly CommonFunctions commFunction;
        public NewUsersList()
        {
            InitializeComponent();
            commFunction = new CommonFunctions();
            BindingContext = viewModel = new UsersListViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

           
            // Reloads the list on every appearance, not just the first, but only when the command
            // reports it can run.
            if (viewModel != null && viewModel.ListAllUserCmd.CanExecute(null))
            {
                viewModel.ListAllUserCmd.Execute(null);
            }

            var baseAnimation = new Animation(v => this.Scale = v, 0, 1);
            // Scales the page from 0 to 1 over 500 ms with 5 ms frames; the repeat callback
            // returns false, so the animation plays once.
            baseAnimation.Commit(this, "SimpleAnimation", 5, 500, Easing.CubicIn, null, () => false);
        }
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                ((ListView)sender).SelectedItem = null;

                // Clearing the selection raises this event again with a null item, which this
                // check ignores; clearing also lets the same row be tapped again.
                if (!(e.SelectedItem is UsersListModel selectedData))
                {
                    return;
                }
                Navigation.PushAsync(new ViewUserDetails(selectedData));

            }
            catch (Exception) { }
        }
        private void AddUserMenu_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The secure-storage value is read synchronously through Result before the
                // condition below uses it.
                string googleUserType = commFunction.GetLocalSecureDataAsync("GoogleUserType").Result.ToString();
                // Microsoft sign-in, or Google sign-in with a stored user type of "true", toggles
                // the floating menu; comparisons ignore case.
                if ((Preferences.Get("IsMicrosoft", "No")).ToLower() == "yes" || ((Preferences.Get("IsGoogle", "No")).ToLower() == "yes" && googleUserType.ToLower() == "true"))
                {
                    fabMenu.MainButtonInternalCommand.Execute(null);
                }
                else
                {
                    if (viewModel.AddNewUserCmd.CanExecute(null))
                    {
                        viewModel.AddNewUserCmd.Execute(null);
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
