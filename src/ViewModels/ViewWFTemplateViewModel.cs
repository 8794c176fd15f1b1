/*
 * Backs a modal page that previews one workflow template and installs it for the current user. The
 * constructor stores the template, reads the client and user name from saved preferences, builds
 * two preview image entries from the template name, and wires two commands. The select command
 * checks connectivity and then runs InstallWorkflow. InstallWorkflow guards on IsBusy, calls the
 * install service and branches on its returned string to alert the user, log through the tracker,
 * or navigate to the workflow list.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Forms.UI.Dialogs;

namespace ZalriTix.ViewModels
{
    public class ViewWFTemplateViewModel : BaseViewModel
    {
        private readonly WelbevikTracking tracker;
        private readonly CommonFunctions commFunction;
        private readonly IAddWorkflowService addServ;

        private WorkflowTemplatesModel wfTemplate;

        /// <summary>
        /// Read once in the constructor and passed to every tracking and install call; each stays
        /// an empty string when its preference is missing.
        /// </summary>
        public String strClient = String.Empty;
        public String strUsername = String.Empty;

        /// <summary>
        /// Holds anonymous objects whose only property, image, carries a preview picture address;
        /// bindings find it by that property name.
        /// </summary>
        public ObservableCollection<Object> Items { get; }
        public WorkflowTemplatesModel WfTemplate
        {
            get => wfTemplate;
            set
            {
                wfTemplate = value;
                OnPropertyChanged("WfTemplate");
            }
        }

		public ICommand CmdGoBack { get; set; }
		public ICommand CmdItemSelected { get; set; }

        public ViewWFTemplateViewModel(WorkflowTemplatesModel WorkflowTemplates)
        {
            IsBusy = false;
            addServ = new AddWorkflowService();
            tracker = new WelbevikTracking();
            commFunction = new CommonFunctions();

            WfTemplate = WorkflowTemplates;

            strClient = Preferences.Get("Client", String.Empty);
            strUsername = Preferences.Get("UserName", String.Empty);

            // Strips spaces and hyphens from the template name to form the image file stem, so
            // "Sales - Lead Tracker" becomes "SalesLeadTracker", giving files ending
            // "SalesLeadTracker_FL1.jpg" and "SalesLeadTracker_FI1.jpg".
            string imgpath = WorkflowTemplates.Name.ToString().Replace(" ", String.Empty).Replace("-", String.Empty);

            Items = new ObservableCollection<object>
            {
                new
                {
                    image = "https://s3.amazonaws.com/assets.templates.example/TemplateImages/" + imgpath + "_FL1.jpg"
                },
                new
                {
                    image = "https://s3.amazonaws.com/assets.templates.example/TemplateImages/" + imgpath + "_FI1.jpg"
                },
            };

            CmdGoBack = new Command(async () =>
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            });

            CmdItemSelected = new Command(async () =>
            {
                var internet = commFunction.DoIHaveInternet();
                // Without connectivity the command does nothing and shows no message.
                if (internet)
                {
                    await InstallWorkflow(WfTemplate);
                }
            });
        }

        private async Task InstallWorkflow(WorkflowTemplatesModel workflowTemplates)
        {

            try
            {
                // Stops a second tap from starting a parallel install while one is still running.
                if (!IsBusy)
                {
                    IsBusy = true;
                    // The loading dialog is disposed when this block exits, whichever branch ran.
                    using (await MaterialDialog.Instance.LoadingDialogAsync(message: "Importing workflow... Please wait..."))
                    {
                        await tracker.Track(strUsername, strClient, "Importing workflow from library.", workflowTemplates.Name);

                        var result = await addServ.InstallWorkflow(strClient, strUsername, workflowTemplates.Name);

                        // The service reports outcomes as strings: "invalid attempt" and "invalid"
                        // share one message, "error" gets another, and any other value counts as
                        // success.
                        if (result == "invalid attempt" || result == "invalid")
                        {
                            await MaterialDialog.Instance.AlertAsync("Hmm, normally you would never see this but sometimes, you know how it goes. Murphy's law at work here. Go ahead and try one more time and if you still see this message, sit back and one of our team members will be right with you, via email.",
                                                        "Welbevik", "OK");
                            await tracker.Track(strUsername, strClient, "Importing workflow from library.",
                                                             "API return Invalid while installing " + workflowTemplates.Name);
                        }
                        else if(result == "error")
                        {
                             await MaterialDialog.Instance.AlertAsync("Unable to install the app. Please try again later.",
                                                        "Welbevik", "OK");

                            await tracker.Track(strUsername, strClient, "Importing workflow from library.",
                                                             "Error while installing " + workflowTemplates.Name);

                        }
                        else
                        {
                            var resultAction = await MaterialDialog.Instance.ConfirmAsync(message: $"Your workflow has been created successfully and is now ready for use. To initiate new record, Go to workflow page and click Add button.",
                                                                title: "Welbevik",
                                                                confirmingText: "OK", dismissiveText: "Cancel");

                            // ConfirmAsync yields a nullable bool; only OK closes this modal and
                            // opens the workflow list, while Cancel or null leaves the page open,
                            // and the success is logged either way.
                            if (resultAction != null)
                            {
                                if (resultAction == true)
                                {
                                    await Application.Current.MainPage.Navigation.PopModalAsync();
                                    await Application.Current.MainPage.Navigation.PushAsync(new Workflows());
                                }
                            }
                            await tracker.Track(strUsername, strClient, "Workflow ", $"{workflowTemplates.Name} Installed successfully");
                        }
                    }
                    IsBusy = false;
                }
            }
            catch (Exception)
            {
                // Any exception from tracking, the service or navigation is swallowed here after
                // clearing IsBusy, so the command can run again.
                IsBusy = false;
            }
        }
    }
}
