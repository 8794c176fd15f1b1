/*
 * Shows a page whose view model is built from a WFList and filters by group through a picker and a
 * search bar. The view model holds the current group ID and the commands. On appearing, the page
 * points the picker at that group, then runs the group-change command. Each later picker change
 * updates the ID and runs the command again.
 */
using System;
using System.Linq;
using ZalriTix.ViewModels;
using ZalriTix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    public partial class WFRecordList : ContentPage
    {
        readonly WFRecordListViewModel vm;

        public WFRecordList(WFList wfData)
        {
            InitializeComponent();
            BindingContext = vm = new WFRecordListViewModel(wfData, stRecList);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm.IsBusy = true;

            // FirstOrDefault yields null when no group matches GrpID, so IndexOf returns -1 and
            // the else branch picks the first group.
            int index = vm.DdlGroupItemsModel.IndexOf(vm.DdlGroupItemsModel.Where(X => X.Group_ID == vm.GrpID).FirstOrDefault());
            if (index >= 0)
            {
                ddlGrpList.SelectedIndex = index; // Set SelectedItem with Binding Issue. so we set selected index only .
            }
            else
            {
                // This raises SelectedIndexChanged, which copies the first group's ID into GrpID.
                ddlGrpList.SelectedIndex = 0;
            }

            vm.IsBusy = false;

            if (vm.GroupChangeCmd.CanExecute(null))
                vm.GroupChangeCmd.Execute(null);
        }
        private void MySearchBarOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            // Only a search box that has been emptied runs the search here.
            if (textChangedEventArgs.NewTextValue == string.Empty && vm.SearchRecCmd.CanExecute(null))
                vm.SearchRecCmd.Execute(null);
        }
        private void DdlGrpList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and then there is no item to cast.
            if (ddlGrpList.SelectedIndex != -1)
            {
                var item = (ddlGroupItemsModel)ddlGrpList.SelectedItem;
                vm.GrpID = item.Group_ID;
                if (vm.GroupChangeCmd.CanExecute(null))
                    vm.GroupChangeCmd.Execute(null);
            }
        }
    }
}
