/*
 * Boots the Xamarin.Forms app, picks the start page from the stored login state, and wires
 * Firebase push notifications to device registration and record-access checks. Login state lives
 * in Xamarin.Essentials Preferences, mainly "IsLoggedIn", "Region", "Client" and "UserName". The
 * constructor, the push handlers set up in OnStart and OnResume all read these values. A user
 * counts as logged in only when IsLoggedIn is true and Region is non-empty. Server calls go
 * through LoginService, and WelbevikTracking at the bottom posts usage events. Exceptions on these
 * paths are caught and discarded, so a failure leaves the current page as it was.
 */
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.FirebasePushNotification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix
{
    public partial class App : Application
    {
        private readonly LoginService loginServ;
        private readonly CommonFunctions commFunctions;
        public static Object ParentWindow { get; set; }
        /// <summary>
        /// Regional settings, set in the constructor from the stored region; WelbevikTracking reads
        /// S3Path from it with a null-conditional, so it may still be null when no one is logged
        /// in.
        /// </summary>
        public static AppConfig Appconfig { get; set; }
        /// <summary>
        /// Holds the service's answer as a string such as "true" or "false"; OnResume compares it
        /// after lower-casing, so "True" also counts as expired.
        /// </summary>
        public string IstrialExpired { get; set; } = "false";
        private readonly WelbevikTracking tracker = new WelbevikTracking();
        public App()
        {
            InitializeComponent();
            XF.Material.Forms.Material.Init(this);
            XF.Material.Forms.Material.Use("Material.Configuration");
            loginServ = new LoginService();
            commFunctions = new CommonFunctions();
            // Both flags are reset on every launch, so values stored by an earlier session are
            // cleared before any page reads them.
            Preferences.Set("IstrialExpired", "false");
            Preferences.Set("IsNewSignup", "false");
            // Logged-in rule used throughout: the flag alone is not enough, a stored region is
            // also required to build Appconfig.
            if (Preferences.Get("IsLoggedIn", false) == true && !string.IsNullOrEmpty(Preferences.Get("Region", "")))
            {
                // Appconfig is set before tracking starts, so the photo path built in
                // WelbevikTracking.Track includes the regional S3 path.
                Appconfig = commFunctions.SetRegionalInfo(Preferences.Get("Region", ""));
                MainPage = new NavigationPage(new ZalriTixMaster());
                // Runs on the thread pool without being awaited, so the constructor shows the page
                // without waiting on the network.
                Task.Run(async () =>
                {
                    await TrackLoginDetail();
                    return;
                });
            }
            else
                MainPage = new NavigationPage(new NewLogin());
        }

        protected override void OnStart()
        {
            try
            {
                string strFCMToken = null;
                CrossFirebasePushNotification.Current.Subscribe("Generald");
                // On each token refresh the new token is stored, and the device is re-registered
                // only for a logged-in user whose Client and UserName are both known.
                CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
                {
                    strFCMToken = p.Token;
                    Preferences.Set("FCMToken", strFCMToken);
                    if (Preferences.Get("IsLoggedIn", false) == true && !string.IsNullOrEmpty(Preferences.Get("Region", "")))
                    {
                        string strClient = Preferences.Get("Client", string.Empty);
                        string strUserName = Preferences.Get("UserName", string.Empty);
                        string strPlatform = Device.RuntimePlatform.ToString();
                        if (!string.IsNullOrEmpty(strClient) && !string.IsNullOrEmpty(strUserName) && strFCMToken != null)
                        {
                            Task.Run(async () =>
                            {
                                await RegisterDevice(strClient, strUserName, strFCMToken, strPlatform);
                                return;
                            });
                        }
                    }

                };

                #region "Register storage values"

                // Stores the token known at startup; a later refresh overwrites it from the
                // handler above.
                Preferences.Set("FCMToken", CrossFirebasePushNotification.Current.Token);
                CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
                {
                };
                // For an opened notification, each payload key is looked up separately. A missing
                // key gives a default pair whose Value is null, so that string stays null. Only
                // RecID and GroupID must be present; Client, Username and DeptID are passed on
                // even when null.
                CrossFirebasePushNotification.Current.OnNotificationOpened += async (s, p) =>
                {
                    if (p != null)
                    {
                        string strClient = null;
                        string strUsername = null;
                        string strDeptID = null;
                        string strGroupID = null;
                        string strRecID = null;
                        strClient = p.Data.FirstOrDefault(x => x.Key == "ClientID").Value?.ToString();
                        strUsername = p.Data.FirstOrDefault(x => x.Key == "Username").Value?.ToString();
                        strDeptID = p.Data.FirstOrDefault(x => x.Key == "DeptID").Value?.ToString();
                        strGroupID = p.Data.FirstOrDefault(x => x.Key == "GroupID").Value?.ToString();
                        strRecID = p.Data.FirstOrDefault(x => x.Key == "RecID").Value?.ToString();
                        if (strRecID != null && strGroupID != null)
                        {
                            await CheckRecordAccess(strClient, strUsername, strGroupID, strDeptID, strRecID);
                        }
                    }
                };

                #endregion
            }
            catch (Exception)
            {
            }
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                // Only iOS re-checks login and trial state on resume; other platforms keep the
                // current page.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (Preferences.Get("IsLoggedIn", false) == true && !string.IsNullOrEmpty(Preferences.Get("Region", "")))
                    {
                        Preferences.Set("IsNewSignup", "false");
                        Task.Run(async () =>
                        {
                            await TrackLoginDetail();
                            return;
                        });
                        // Blocks until the trial status arrives, so the comparison below sees the
                        // new value and not the one from an earlier resume.
                        GetTrialStatus();

                        if (IstrialExpired.ToString().ToLower() == "true")
                        {
                            MainPage = new NavigationPage(new NewLogin());
                        }
                    }
                    else
                    {
                        MainPage = new NavigationPage(new NewLogin());
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Records an "Auto login" event with the stored user and client; any failure is ignored,
        /// so it never stops startup or resume.
        /// </summary>
        private async Task TrackLoginDetail()
        {
            try
            {
                await tracker.Track(Preferences.Get("UserName", string.Empty), Preferences.Get("Client", string.Empty), "Login", "Auto login");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks the service whether this user may open the record and acts on the Status of the
        /// first returned entry. "error" and "no access" show alerts, and "allow" opens the main
        /// page if the user is still logged in, otherwise the login page. An empty list or any
        /// other status changes nothing.
        /// </summary>
        public async Task CheckRecordAccess(string strClient, string strUserName, string strGroupID, string strDeptID, string strRecID)
        {
            try
            {
                var jresult = await loginServ.CheckRecordAccess(strClient, strUserName, strGroupID, strDeptID, strRecID);
                // The raw result is checked as JSON before deserializing, so malformed text is
                // skipped quietly instead of throwing inside DeserializeObject.
                if (jresult != null && ValidateJSON(Convert.ToString(jresult)))
                {
                    List<RecordStatus> jResultList = JsonConvert.DeserializeObject<List<RecordStatus>>(Convert.ToString(jresult), new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                    if (jResultList.Count > 0)
                    {
                        if (jResultList[0].Status.ToString().ToLower() == "error")
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Welbevik", "Error Occured,Try again Later. Error Code - 53 ", "OK");
                        else if (jResultList[0].Status.ToString().ToLower() == "no access")
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Welbevik", "The record you are trying to access has moved and you no longer have permission to view this record. This might be due to another user in the same role completing the review. Please contact your Administrator if you think you are the only authorized user.", "OK");
                        else if (jResultList[0].Status.ToString().ToLower() == "allow")
                        {
                            if (Preferences.Get("IsLoggedIn", false) == true && !string.IsNullOrEmpty(Preferences.Get("Region", "")))
                            {
                                Preferences.Set("IsNewSignup", "false");
                                // Awaited, so the "Notification Opened" event, with its group,
                                // dept and record ids, is sent before MainPage is replaced.
                                await Task.Run(async () =>
                                {
                                    await tracker.Track(Preferences.Get("UserName", string.Empty), Preferences.Get("Client", string.Empty),
                                        "Notification Opened", "Group ID - " + strGroupID + " Dept ID - " + strDeptID + " Record ID - " + strRecID);
                                    return;
                                });
                                MainPage = new NavigationPage(new ZalriTixMaster());
                            }
                            else
                            {
                                MainPage = new NavigationPage(new NewLogin()); // Page for login
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends the push token and platform name for this client and user to the service; callers
        /// run it in the background and any exception is dropped.
        /// </summary>
        public async Task RegisterDevice(string strClient, string strUserName, string strFCMToken, string strDeviceOS)
        {
            try
            {
                await loginServ.RegisterDevice(strClient, strUserName, strFCMToken, strDeviceOS);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true when the text parses as any JSON token; for example "[{}]" gives true and
        /// "abc" gives false through the JsonReaderException branch.
        /// </summary>
        public bool ValidateJSON(string s)
        {
            try
            {
                JToken.Parse(s);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the service call on the thread pool and blocks the caller with Wait. It stores the
        /// answer both in IstrialExpired and in the "IstrialExpired" preference.
        /// </summary>
        public void GetTrialStatus()
        {
            try
            {
                Task.Run(async () =>
                {
                    var strClient = Preferences.Get("Client", string.Empty);
                    var strUserName = Preferences.Get("UserName", string.Empty);
                    IstrialExpired = await loginServ.GetTrialStatus(strUserName, strClient);
                    Preferences.Set("IstrialExpired", IstrialExpired);
                    return;
                }).Wait();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Builds a usage record from the user, client, device and app version and posts it through
    /// UserTrackingService, but only while Config.TrackerEnabled is true.
    /// </summary>
    public class WelbevikTracking : IUserTracking
    {
        private readonly UserTrackingService usertrackService = new UserTrackingService();
        private readonly Cryptography cryptographer = new Cryptography();
        public async Task Track(string strUserName, string strClient, string strEventName, string strDesc)
        {
            try
            {
                if (Config.TrackerEnabled)
                {
                    // Client and user are trimmed before joining, so client " acme " with user
                    // "bob" gives SessionID "acmebob" and photo path S3Path + "/UserPhotos/acme/"
                    // + the stored MyPhoto name. Key holds the lower-cased user name encrypted by
                    // Cryptography.
                    var trackDetail = new UserTrackingModel
                    {
                        UserName = strUserName,
                        Clientid = strClient.Trim(),
                        SessionID = strClient.Trim() + strUserName.Trim(),
                        Key = cryptographer.Encrypt(strUserName.ToLower(), "ENCRYPTION_KEY_PLACEHOLDER"),
                        Event = strEventName,
                        Desc = strDesc,
                        UserPhoto = App.Appconfig?.S3Path + "/UserPhotos/" + strClient.Trim() + "/" + Preferences.Get("MyPhoto", string.Empty),
                        DeviceOS = DeviceInfo.Manufacturer + " - " + DeviceInfo.Idiom.ToString() + " - " + DeviceInfo.Model,
                        DeviceOSVersion = DeviceInfo.Platform.ToString() + " - " + DeviceInfo.Manufacturer + " - " + DeviceInfo.Idiom.ToString() + " - " + DeviceInfo.Model + " - " + DeviceInfo.VersionString,
                        AppVersion = AppInfo.VersionString
                    };
                    // Errors from the post are swallowed, so tracking never interrupts login or
                    // notification handling.
                    await usertrackService.TrackUserDetails(trackDetail);
                }
             
            }
            catch(Exception)
            {
            }
        }
    }
}
