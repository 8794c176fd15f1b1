/*
 * Holds the data for a dropdown: BindableData is the full list of choices and SelectedData is the
 * chosen subset, and each raises a change notification when replaced so bound views refresh.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZalriTix.ViewModels
{
    public class DropDownViewModel : BaseViewModel
    {
        private List<string> selectedData;
        private List<string> bindableData;

        public List<string> SelectedData
        {
            get { return selectedData; }
            set
            {
                selectedData = value;
                OnPropertyChanged("SelectedData");
            }
        }

        public List<string> BindableData
        {
            get { return bindableData; }
            set
            {
                bindableData = value;
                OnPropertyChanged("BindableData");
            }
        }

        public Button ClickedButton { get; set; }

        /// <summary>
        /// Keeps the caller's list references as given, so later changes to those lists show here,
        /// but adding to them raises no notification.
        /// </summary>
        public DropDownViewModel(List<string> ddlData, List<string> ddlSelectedData)
        {
            SelectedData = ddlSelectedData;
            BindableData = ddlData;
        }
    }
}
