/*
 * Shows an onboarding page without a navigation bar whose XAML binds to four fixed
 * image-and-caption items, and opens NewClientsInfo modally when the button handler fires.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZalriTix.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewOnboarding : ContentPage
    {
        private readonly WelbevikTracking tracker;
        private readonly LoginService serv;
        public ObservableCollection<object> Items { get; }

        public NewOnboarding()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            
            InitializeComponent();

            tracker = new WelbevikTracking();
            serv = new LoginService();
            // Anonymous objects work here because XAML bindings look up ImgSource and Title by
            // name at runtime.
            Items = new ObservableCollection<object>
            {
                new {ImgSource = "welcomeimg1.png", Title = "Select Category and click on workflow to add"},
                new {ImgSource = "welcomeimg2.png", Title = "List of workflows and lookups"},
                new {ImgSource = "welcomeimg3.png", Title = "Click to initiate a new request"},
                new {ImgSource = "welcomeimg4.png", Title = "Fill in the request and click Submit"},
            };
            // Set after Items is filled, so the page's bindings resolve against its own
            // properties.
            BindingContext = this;
        }

        private void NavigateToAddWorkflow_OnClicked(object sender, EventArgs e)
        {
            // Not awaited, so the handler returns before the animated push finishes.
            Navigation.PushModalAsync(new NewClientsInfo(), true);
        }
    }
}
