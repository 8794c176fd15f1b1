/*
 * Roles page that runs the view model's load command on each appearance when it may execute, then
 * grows the page in from nothing; row selection is cleared at once.
 */
using ZalriTix.Helpers;
using ZalriTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RolesList : ContentPage
    {
        private readonly RolesListViewModel vModel;

        public RolesList()
        {
            InitializeComponent();
            // The field keeps the same instance as the binding context so OnAppearing can run its
            // command.
            BindingContext = vModel = new RolesListViewModel();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (vModel!=null && vModel.GetRolesListCmd.CanExecute(null))
            {
                vModel.GetRolesListCmd.Execute(null);
            }
			// Scales from 0 to 1 over 1000 ms in 5 ms steps; the repeat callback returns false, so
			// it plays once.
			new Animation(f => this.Scale = f, 0, 1).Commit(this, "SimpleAnimation", 5, 1000, Easing.CubicIn, null, () => false);
		}

        /// <summary>
        /// Resetting SelectedItem to null raises this event again with a null item.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
    }
}
