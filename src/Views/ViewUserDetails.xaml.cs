/*
 * Shows one user's details in a page bound to a view model built from that user and the page's
 * navigation; each time the page appears it scales in, and flipping the active switch sends a
 * status change through the view model's command.
 */
using ZalriTix.Models;
using ZalriTix.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewUserDetails : ContentPage
    {
        private readonly ViewUserDetailsViewModel vModel;
        public ViewUserDetails(UsersListModel UserDetails)
        {
            InitializeComponent();
            // The view model is kept in a field so the switch handler can reach its status and
            // command.
            BindingContext = vModel = new ViewUserDetailsViewModel(UserDetails, Navigation);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Scales the page from 0 to 1 over 500 ms, stepping every 5 ms; the repeat callback
            // returns false, so it plays once per appearance.
            new Animation(v => Scale = v, 0, 1)
              .Commit(this, "ViewUserDetails", 5, 500, Easing.CubicIn, null, () => false);
        }

        private void ActiveSwitch_Activated(object sender, XF.Material.Forms.UI.ActivatedEventArgs e)
        {
            try
            {
                // The command runs only when the switch's status differs from the initial status,
                // so switching back to the starting value sends nothing.
                if (vModel != null && vModel.InitialStatus != vModel.UserStatus && vModel.ChangeStatusCommand.CanExecute(null))
                {
                    vModel.ChangeStatusCommand.Execute(null);
                }
            }
            catch(Exception ex) { }
        }
    }
}
