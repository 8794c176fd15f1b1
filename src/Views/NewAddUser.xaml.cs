/*
 * Hosts the add-user form, bound to a view model built from the given user list, page navigation
 * and the Microsoft or Google flags; the two picker handlers copy the chosen directory user's
 * identity into that view model.
 */
using ZalriTix.Models;
using ZalriTix.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewAddUser : ContentPage
    {
        /// <summary>
        /// Same instance as BindingContext, so handler writes reach the bound fields.
        /// </summary>
        private readonly AddNewUserViewModel vm;
        public NewAddUser(List<UsersListModel> users, bool IsMicrosoft = false, bool IsGoogle = false)
        {
            InitializeComponent();
            BindingContext = vm = new AddNewUserViewModel(users, Navigation, IsMicrosoft, IsGoogle);
        }

        private void DDLMSUsers_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void MaterialTextField_ChoiceSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // An index of -1 means nothing is selected, so the fields keep their values.
                if (e.SelectedItemIndex != -1)
                {
                    var _sourceObj = ((MSUsers)e.SelectedItem);
                    // The login ID and email both take the principal name; display name follows.
                    vm.UserEmail = vm.UserLoginID = _sourceObj.UserPrincipalName;
                    vm.Name = _sourceObj.DisplayName;
                }

            }
            catch (Exception)
            {
               
            }
        }

        private void ddlGoogleUsers_ChoiceSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e.SelectedItemIndex != -1)
                {
                    // If the cast or Name access throws, the catch ends the update silently,
                    // possibly after the email and login were already set.
                    var _sourceObj = ((GUsers)e.SelectedItem);
                    vm.UserEmail = vm.UserLoginID = _sourceObj.PrimaryEmail;
                    vm.Name = _sourceObj.Name.FullName;
                }

            }
            catch (Exception)
            { }
        }
    }
}
