/*
 * Shell page whose menu list drives the app's navigation. The constructor picks the first detail
 * page from a stored signup flag and any pending QR link. The menu handler logs each tap, then
 * logs out, opens the scanner or shows the item's target page. Scanned or linked QR text is cut
 * down to an ID, and GetDetailsByQRID turns that ID into a lookup, an access check, and either a
 * record page or an alert. The swap-camera command flips UseRearCamera and reopens the scanner, so
 * QRScanner reads the flag each time it builds its options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ZalriTix.Services;
using ZalriTix.Models;
using ZalriTix.Helpers;
namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZalriTixMaster : MasterDetailPage
    {
        /// <summary>
        /// Shared by the QR lookup, the access check and the logout call that clears the user's
        /// details on the server.
        /// </summary>
        PendingTaskService serv;
        public bool UseRearCamera { get; set; }
        /// <summary>
        /// Set only by the constructor when still null; every scanner page built by QRScanner gets
        /// this same command on its toolbar button.
        /// </summary>
        public Command _cmdSwapCamera;
        public Command CmdSwapCamera
        {
            get
            {
                return _cmdSwapCamera;
            }
            set
            {
                _cmdSwapCamera = value;
            }
        }
        NavigationService navi;
        ValidateJsonHelper jsonHelper;
        CommonFunctions commfns;
        WelbevikTracking tracker;

        public ZalriTixMaster()
        {
            try
            {
                InitializeComponent();
                MasterPage.ListView.ItemSelected += ListView_ItemSelected;
                navi = new NavigationService();
                NavigationPage.SetHasNavigationBar(this, false);

                serv = new PendingTaskService();
                commfns = new CommonFunctions();
                tracker = new WelbevikTracking();
                jsonHelper = new ValidateJsonHelper();
                // The flag is stored as text, and a missing key reads as "false", so only an
                // explicit non-"false" value opens the new-workflow page.
                if (Preferences.Get("IsNewSignup", "false") == "false")
                {
                    // Worked example: "p?rid=15" splits on '?' to "rid=15", then on '=' to
                    // ["rid","15"], so ID is "15".
                    if (Config.QRLink.Length > 0)
                    {
                        // Workflows stays as the detail page while the lookup runs; on "allow" the
                        // record page is opened through navi.
                        Detail = new NavigationPage(new Workflows());
                        string[] strVals = Config.QRLink.Split('?')[1].Split('=');
                        string ID = strVals[1];
                        // Cleared so that building this page again does not repeat the same
                        // lookup.
                        Config.QRLink = "";
                        // GetDetailsByQRID posts its work to the main thread, so this background
                        // task ends as soon as that is queued.
                        Task.Run(() =>
                        {
                            GetDetailsByQRID(ID);
                        });
                    }
                    else
                        Detail = new NavigationPage(new DashboardNew());
                }
                else
                    Detail = new NavigationPage(new NewAddWorkflow());
                // The command pops the open scanner page and pushes a new one, because the camera
                // is chosen only when the scanner page is built.
                if (_cmdSwapCamera is null)
                    _cmdSwapCamera = new Command(() =>
                    {
                        UseRearCamera = !UseRearCamera;
                        Navigation.PopAsync(animated: true);
                        QRScanner();
                    });
            }
            catch (Exception ex)
            {
            }
        }
        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                ((ListView)sender).SelectedItem = null;
                // Clearing the selection lets the same item be tapped again; that clear raises
                // this event again with a null item, which returns here.
                var item = e.SelectedItem as ZalriTixMasterMenuItem;
                if (item == null)
                    return;
                string strUser = Preferences.Get("UserName", string.Empty);
                string strClient = Preferences.Get("Client", string.Empty);
                // The push token serves as the device ID sent with the logout call.
                string strDeviceID = Preferences.Get("FCMToken", string.Empty);
                // Not awaited, so menu handling goes on without waiting for the tracking call.
                Task.Run(async () =>
                {
                    await tracker.Track(strUser, strClient, "Menu Item ", item.Title.ToString() + " Clicked");
                });
                // Titles are matched in lower case; only "logout" and "scan qr code" are special,
                // and every other item opens a new instance of its TargetType.
                if (item.Title.ToString().ToLower() == "logout")
                {
                    commfns.ClearAppData();
                    Preferences.Set("IsLoggedIn", false);
                    // Not awaited: the login page replaces the main page at once while the server
                    // call runs, and its result is discarded.
                    Task.Run<bool>(async () =>
                    {
                        return await serv.ClearUserDetailsInDB(strUser, strClient, strDeviceID);
                    });
                    Application.Current.MainPage = new NavigationPage(new NewLogin());
                }
                else if (item.Title.ToString().ToLower() == "scan qr code")
                {
                    QRScanner();
                    // Closes the menu panel.
                    IsPresented = false;
                }
                else
                {
                    // TargetType needs a public parameterless constructor and must be a Page;
                    // otherwise creation or the cast throws and lands in the catch below.
                    Page page = (Page)Activator.CreateInstance(item.TargetType);
                    page.Title = item.Title;
                    Detail = new NavigationPage(page);
                    IsPresented = false;
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// async void, so callers cannot await it; if camera permission is not granted, no scanner
        /// page is pushed.
        /// </summary>
        public async void QRScanner()
        {
            if (!await Utils.CheckPermissions(Permission.Camera))
                return;
            // The default scan prefers the front camera and also tries inverted codes.
            MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions
            {
                AutoRotate = false,
                UseFrontCameraIfAvailable = true,
                TryHarder = true,
                TryInverted = true,
            };
            // The rear-camera options drop both UseFrontCameraIfAvailable and TryInverted.
            if (UseRearCamera)
            {
                options = new MobileBarcodeScanningOptions
                {
                    AutoRotate = false,
                    TryHarder = true,
                };
            }
            var ScannerPage = new ZXingScannerPage(options)
            {
                DefaultOverlayTopText = "Align the barcode within the frame",
                DefaultOverlayBottomText = string.Empty,
                DefaultOverlayShowFlashButton = true,
                Title = "Scan QR Code",
            };
            var qrButton = new ToolbarItem
            {
                IconImageSource = "ic_switch_camera.png",
                Command = _cmdSwapCamera
            };
            ScannerPage.ToolbarItems.Add(qrButton);
            ScannerPage.OnScanResult += (result) =>
            {
                try
                {
                    // Stops scanning so later frames raise no more results while the page is being
                    // closed.
                    ScannerPage.IsScanning = false;
                    // Popping the page and any alert are posted to the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await Navigation.PopAsync();
                            commfns.ShowToastMessage("Please wait.. Checking access details.");

                            // Text with no '?' or no '=' after it throws here, and the catch shows
                            // the invalid-code alert.
                            string ID = result.Text.Split('?')[1].Split('=')[1];
                            // Not awaited; the method posts its own work and returns.
                            GetDetailsByQRID(ID);
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert("Welbevik", "Invalid QR Code.", "OK");
                        }
                    });
                }
                catch (Exception ex)
                {

                }
            };
            // Pushed on this page's navigation stack, which is the stack PopAsync removes it from
            // after a scan or a camera swap.
            await Navigation.PushAsync(ScannerPage);
        }
        /// <summary>
        /// Logs the scan, looks up the record for the ID, checks access, then opens the record or
        /// shows an alert. The work runs as a main-thread callback, so exceptions inside it are
        /// caught by the callback's own try.
        /// </summary>
        public void GetDetailsByQRID(string strID)
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                    // Awaited, so the lookup starts only after the tracking call finishes.
                    await Task.Run(async () =>
                    {
                        await tracker.Track(Preferences.Get("UserName", string.Empty), Preferences.Get("Client", string.Empty), "QR Code Scanned", " ID - " + strID);
                    });
                    // The response must be a JSON object holding a "Table" array; only its first
                    // row is used.
                    JToken token = JObject.Parse(await serv.GetDetailsByQRID(Preferences.Get("UserName", string.Empty), Preferences.Get("Client", string.Empty), strID));
                    JToken recdtls = token["Table"];
                    // An empty table, an access reply that is not valid JSON, and an empty status
                    // list all show the same moved-record alert.
                    if (recdtls.Count() > 0)
                    {
                        string strDeptName = recdtls[0]["Dept_Name"].ToString();
                        string strGroupID = recdtls[0]["Group_ID"].ToString();
                        string strRecID = recdtls[0]["Record_ID"].ToString();
                        string strDeptID = recdtls[0]["Dept_ID"].ToString();
                        var rec = await serv.CheckRecordAccess(Preferences.Get("UserName", string.Empty), Preferences.Get("Client", string.Empty), strRecID, strGroupID, strDeptID);
                        // The reply is checked as JSON before it is read as a list of
                        // RecordStatus, with null values skipped.
                        if (jsonHelper.ValidateJSON(rec.ToString()))
                        {
                            List<RecordStatus> recstatus = JsonConvert.DeserializeObject<List<RecordStatus>>(rec.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                            if (recstatus.Count > 0)
                            {
                                // Matched in lower case; a status other than error, no access or
                                // allow shows nothing.
                                var strStatus = recstatus[0].Status.ToString();

                                if (strStatus.ToLower() == "error")
                                    await Application.Current.MainPage.DisplayAlert("Welbevik", "Not able to open up record. Error Code - 3 ", "OK");
                                else if (strStatus.ToLower() == "no access")
                                    await Application.Current.MainPage.DisplayAlert("Welbevik", "The record you are trying to access has moved and you no longer have permission to view this record. This might be due to another user in the same role completing the review. Please contact your Administrator if you think you are the only authorized user.", "OK");
                                else if (strStatus.ToLower() == "allow")
                                {
                                    // Title is "Initiate" when the record ID is "0", otherwise "#
                                    // " plus the ID, such as "# 15".
                                    navi.NavigateToRecDetailsPage(new RecordDetails(strDeptName, strGroupID, strRecID, strDeptID)
                                    {
                                        Title = (strRecID == "0") ? "Initiate" : "# " + strRecID
                                    });
                                }
                            }
                            else
                                await Application.Current.MainPage.DisplayAlert("Welbevik", "The record you are trying to access has moved and you no longer have permission to view this record. This might be due to another user in the same role completing the review. Please contact your Administrator if you think you are the only authorized user.", "OK");
                        }
                        else
                            await Application.Current.MainPage.DisplayAlert("Welbevik", "The record you are trying to access has moved and you no longer have permission to view this record. This might be due to another user in the same role completing the review. Please contact your Administrator if you think you are the only authorized user.", "OK");
                    }
                    else
                        await Application.Current.MainPage.DisplayAlert("Welbevik", "The record you are trying to access has moved and you no longer have permission to view this record. This might be due to another user in the same role completing the review. Please contact your Administrator if you think you are the only authorized user.", "OK");
                    }
                    catch (Exception ex)
                    {
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }
    }
}
