// Stands in for the XF.Material package's dialogs (MaterialDialog, IMaterialModalPage and their
// configurations): they show Xamarin.Forms page dialogs on the main page, which the user answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using XF.Material.Forms.UI.Dialogs.Configurations;
using XF.Material.Forms.UI.Internals;

namespace XF.Material.Forms.UI.Dialogs
{
    public interface IMaterialModalPage : IDisposable
    {
        string MessageText { get; set; }
        Task DismissAsync();
    }

    public class MaterialDialog
    {
        public static MaterialDialog Instance { get; } = new MaterialDialog();

        static Page Page => Application.Current.MainPage;

        // The callers name the button's text four ways; each name has its overload.
        public Task AlertAsync(string message, string title = null, string acceptButtonText = "OK", MaterialAlertDialogConfiguration configuration = null)
            => Device.InvokeOnMainThreadAsync(() => Page.DisplayAlert(title, message, acceptButtonText));

        public Task AlertAsync(string message, string title, string okText) => AlertAsync(message, title, okText, null);

        public Task AlertAsync(string message, string title, object acknowledgeText) => AlertAsync(message, title, acknowledgeText?.ToString(), null);

        /// <summary>
        /// The configuration reaches the first overload, which ignores it in this stub; XF.Material
        /// styles the dialog with it.
        /// </summary>
        public Task AlertAsync(string message, string title, object confirmingText, MaterialAlertDialogConfiguration configuration)
            => AlertAsync(message, title, confirmingText?.ToString(), configuration);

        // Confirming gives true, dismissing gives false.
        public async Task<bool?> ConfirmAsync(string message, string title = null, string confirmingText = "OK", string dismissiveText = "Cancel",
            MaterialAlertDialogConfiguration configuration = null)
            => await Device.InvokeOnMainThreadAsync(() => Page.DisplayAlert(title, message, confirmingText, dismissiveText));

        /// <summary>
        /// msDuration is ignored here and the message waits for a tap as an alert, where
        /// XF.Material shows a snackbar that hides itself after msDuration.
        /// </summary>
        public Task SnackbarAsync(string message, string actionButtonText, int msDuration = 3000)
            => AlertAsync(message, null, actionButtonText ?? "OK");

        /// <summary>
        /// Nothing is shown in this stub and the configuration is ignored, while XF.Material puts
        /// up a modal loading dialog that stays until DismissAsync.
        /// </summary>
        public Task<IMaterialModalPage> LoadingDialogAsync(string message, MaterialLoadingDialogConfiguration configuration = null)
            => Task.FromResult<IMaterialModalPage>(new MaterialLoadingDialog { MessageText = message });

        public Task<IMaterialModalPage> LoadingSnackbarAsync(string message) => LoadingDialogAsync(message);

        // A prompt listing the choices, answered with the chosen ones comma separated; gives their
        // indices, or null when cancelled.
        public async Task<int[]> SelectChoicesAsync(string title, IList<string> choices, IList<int> selectedIndices,
            string confirmingText = "OK", string dismissiveText = "Cancel")
        {
            var selected = selectedIndices?.Where(i => i >= 0 && i < choices.Count).Select(i => choices[i]) ?? new string[0];
            var answer = await Device.InvokeOnMainThreadAsync(() => Page.DisplayPromptAsync(title, "Choices: " + string.Join(", ", choices),
                confirmingText, dismissiveText, initialValue: string.Join(", ", selected)));
            return answer?.Split(',').Select(s => choices.IndexOf(s.Trim())).Where(i => i >= 0).Distinct().ToArray();
        }

        // The view on a modal page with the buttons: confirming gives true, dismissing false, going
        // back null.
        public Task<bool?> ShowCustomContentAsync(View view, string message, string title, string confirmingText = "OK",
            string dismissiveText = "Cancel", MaterialAlertDialogConfiguration configuration = null)
        {
            async Task<bool?> Show()
            {
                var page = new MaterialCustomContentPage(Page.Navigation, view, message, title, confirmingText, dismissiveText);
                await Page.Navigation.PushModalAsync(page);
                // The work that waits here now waits for the user, as on an alert: it no longer counts as running.
                var main = System.Threading.SynchronizationContext.Current;
                main?.OperationCompleted();
                try { return await page.Result; } finally { main?.OperationStarted(); }
            }
            return Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(Show) : Show();
        }
    }
}

namespace XF.Material.Forms.UI.Dialogs.Configurations
{
    public class MaterialAlertDialogConfiguration { }

    public class MaterialLoadingDialogConfiguration { }
}

namespace XF.Material.Forms.UI.Internals
{
    public class MaterialLoadingDialog : XF.Material.Forms.UI.Dialogs.IMaterialModalPage
    {
        public string MessageText { get; set; }
        /// <summary>
        /// Dismissing and disposing do nothing here, since no dialog was put up; in XF.Material
        /// they close the loading dialog.
        /// </summary>
        public Task DismissAsync() => Task.CompletedTask;
        public void Dispose() { }
    }

    public class MaterialCustomContentPage : ContentPage
    {
        readonly INavigation nav;
        readonly TaskCompletionSource<bool?> tcs = new TaskCompletionSource<bool?>();
        bool? result;

        public MaterialCustomContentPage(INavigation navigation, View view, string message, string title, string confirmingText, string dismissiveText)
        {
            nav = navigation;
            Title = title;
            var stack = new StackLayout();
            if (!string.IsNullOrEmpty(message)) stack.Children.Add(new Label { Text = message });
            stack.Children.Add(view);
            foreach (var (text, value) in new[] { (confirmingText, true), (dismissiveText, false) })
            {
                if (string.IsNullOrEmpty(text)) continue;
                var button = new Button { Text = text };
                button.Clicked += async (s, e) => { result = value; await nav.PopModalAsync(); tcs.TrySetResult(value); };
                stack.Children.Add(button);
            }
            Content = new ScrollView { Content = stack };
        }

        public Task<bool?> Result => tcs.Task;

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (!nav.ModalStack.Contains(this)) tcs.TrySetResult(result);
        }
    }
}
