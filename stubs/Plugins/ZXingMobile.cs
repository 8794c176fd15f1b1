// Stands in for ZXing.Net.Mobile(.Forms): the scanner page asks the code's text in a prompt when it
// appears and reports it as a scan result; a cancelled prompt leaves the page.
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;
using PluginStandIns;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? AutoRotate { get; set; }
        public bool? UseFrontCameraIfAvailable { get; set; }
        public bool? TryHarder { get; set; }
        public bool? TryInverted { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);
        public event ScanResultDelegate OnScanResult;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null) => Options = options;
        public MobileBarcodeScanningOptions Options { get; }
        public string DefaultOverlayTopText { get; set; }
        public string DefaultOverlayBottomText { get; set; }
        public bool DefaultOverlayShowFlashButton { get; set; }
        public bool IsScanning { get; set; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
            var text = await Screen.Ask(Title, "Code text");
            if (string.IsNullOrEmpty(text))
                await Navigation.PopAsync();
            else if (IsScanning)
                OnScanResult?.Invoke(new Result(text, null, null, BarcodeFormat.QR_CODE));
        }
    }
}
