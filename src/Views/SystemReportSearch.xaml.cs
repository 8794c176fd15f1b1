/*
 * A popup for searching a system report, bound to a view model built from the report details, the
 * table view model and this page's navigation. The picker's selection change is forwarded to that
 * view model's workflow command.
 */
using System;
using ZalriTix.Models;
using ZalriTix.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    public partial class SystemReportSearch : PopupPage
    {
        private readonly SystemReportSearchViewModel vModel;

        public SystemReportSearch(ReportsListModel rptDetails, ViewSystemReportViewModel tblViewModel)
        {
            InitializeComponent();
            // The view model is also kept in a field so the picker handler can reach its command.
            BindingContext = vModel = new SystemReportSearchViewModel(rptDetails, tblViewModel, Navigation);
        }

        /// <summary>
        /// Handles the change of selection of Workflows
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DdlWorkflows_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var picker = (CustomControls.ExtendedPicker)sender;
                // An index of -1 means nothing is selected, so the command is not run.
                if (picker.SelectedIndex == -1)
                {
                    return;
                }

                var selectedItem = (ReportRecordsList)picker.SelectedItem;
                // The command runs with no parameter and only when it reports it can execute.
                if (vModel.CmdChangeWorkflowEvent.CanExecute(null))
                {
                    vModel.CmdChangeWorkflowEvent.Execute(null);
                }
            }
            catch (Exception) { return; }
        }

       
    }
}
