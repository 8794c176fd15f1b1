/*
 * Wraps account-related calls to a remote JSON API, one async method per endpoint. Each method
 * builds a JObject of request fields, adds a "key" field encrypted with Config.API from a value
 * (mostly the lower-cased username), posts it with a fresh HttpClient, and converts the reply.
 * Every method catches all exceptions and turns them into a fallback return (null, "error" or
 * nothing), so callers get sentinel values rather than exceptions. Base URLs come from
 * App.Appconfig, except in ValidateClientRegion, and the only shared state is the two helpers
 * created in the constructor.
 */
namespace ZalriTix.Services
{
    using ZalriTix.Helpers;
    using ZalriTix.Models;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Text;

    public class LoginService
    {
        /// <summary>
        /// Used only to build the "key" field of each request body.
        /// </summary>
        private readonly Cryptography cryptographer;
        /// <summary>
        /// Decides, in the two login paths and the reset path, whether the reply text has its outer
        /// brackets stripped.
        /// </summary>
        private readonly ValidateJsonHelper validate;
        public LoginService()
        {
            this.cryptographer = new Cryptography();
            this.validate = new ValidateJsonHelper();
        }
        /// <summary>
        /// Posts client, lower-cased username and password to "login/" and returns text. It gives
        /// null if anything throws and "error" on a non-success status. Otherwise it returns the
        /// deserialized reply, without its outer brackets when ValidateJSON accepts it. A null
        /// username throws at ToLower and so yields null, while a null client or password is sent
        /// as an empty string.
        /// </summary>
        public async Task<string> WelbevikLogin(string strUsername, string strPwd, string strClientID)
        {
            try
            {
                // A new HttpClient is made per call and disposed when the using block ends; every
                // method in the class repeats this pattern.
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("accept", "application/json");

                    // With no Appconfig the URL is just "login/", which new Uri rejects as not
                    // absolute, so the call ends in the catch and returns null.
                    string APIURL = App.Appconfig?.LiveAPIURL + "login/";
                    
                    var jObject = new JObject
                    {
                        { "client", strClientID ?? string.Empty },
                        { "username", strUsername.ToLower() },
                        { "password", strPwd ?? string.Empty }
                    };

                    // The key encrypts the same lower-cased username sent in the "username" field,
                    // with Config.API as the second argument.
                    jObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var body = new StringContent(jObject.ToString(),Encoding.UTF8, "application/json");
                    
                    HttpResponseMessage response = await httpClient.PostAsync(new Uri(APIURL), body);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        // An empty body deserializes to null, and the json1.ToString() call below
                        // then throws on the null dynamic value and lands in the catch.
                        dynamic json1 = JsonConvert.DeserializeObject(responseBody, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                        if (validate.ValidateJSON(json1.ToString()))
                        {
                            // Example: the indented text of [{"token":"x"}] loses its outer '['
                            // and ']', leaving the object text with its surrounding whitespace;
                            // the trims remove every leading '[' and trailing ']' character, not
                            // just one pair.
                            json1 = json1.ToString().TrimEnd(']').TrimStart('[');
                        }
                        // When ValidateJSON rejects the text, json1 is still the Json.NET value
                        // itself, and its conversion to string is left to the dynamic runtime
                        // binder.
                        return json1;
                    }

                    // A non-success status is reported as the literal "error", distinct from null,
                    // which only the catch returns.
                    return "error";
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Posts client, email and lower-cased username to "forgotpwd/" and always returns a
        /// string. It gives "error" for a non-success status or any exception, and otherwise
        /// returns JSON text re-formatted by Json.NET.
        /// </summary>
        public async Task<string> WelbevikResetPwd(string strClientID, string strEmail, string strUsername)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string APIURL = App.Appconfig?.LiveAPIURL + "forgotpwd/";
                   
                    var jObject = new JObject
                    {
                        { "client", strClientID ?? string.Empty },
                        { "email", strEmail ?? string.Empty },
                        { "username", strUsername.ToLower() }
                    };
                    
                    // Unlike the other calls, the key encrypts a fixed literal rather than the
                    // username, so it is the same for every user.
                    jObject.Add("key", cryptographer.Encrypt("Cf!ow", Config.API));

                    var body = new StringContent(jObject.ToString(), Encoding.UTF8, "application/json");
                    
                    HttpResponseMessage response = await client.PostAsync(new Uri(APIURL), body);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        // Deserialized without the NullValueHandling settings the other methods
                        // pass; an empty body gives null and the ToString call below then lands in
                        // the catch.
                        dynamic json1 = JsonConvert.DeserializeObject(responseBody);


                        if (validate.ValidateJSON(json1.ToString()))
                        {
                            // JObject.Parse needs the stripped text to be one JSON object. A
                            // stripped array of several objects, or a bare value, throws and
                            // returns "error" through the catch.
                            return JObject.Parse(json1.ToString().TrimEnd(']').TrimStart('[')).ToString();
                        }
                        // Parses the raw body a second time and returns its Json.NET text form, so
                        // an object or array reply comes back as indented JSON rather than the
                        // original characters.
                        return JsonConvert.DeserializeObject(responseBody).ToString();
                    }
                    return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }
        /// <summary>
        /// Follows the same result rules as WelbevikLogin: null on an exception, "error" on a
        /// non-success status. It differs only in sending no password and using the "googlelogin/"
        /// endpoint.
        /// </summary>
        public async Task<string> GoogleLogin(string strUsername, string strClientID)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string APIURL = App.Appconfig?.LiveAPIURL + "googlelogin/";
                    
                    var jObject = new JObject
                    {
                        { "client", strClientID ?? string.Empty },
                        { "username", strUsername.ToLower() }
                    };

                    // The key is built exactly as in WelbevikLogin; the body differs only in
                    // having no password field.
                    jObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var body = new StringContent(jObject.ToString(), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(new Uri(APIURL), body);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        dynamic json1 = JsonConvert.DeserializeObject(responseBody, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                        if (validate.ValidateJSON(json1.ToString()))
                        {
                            // Same bracket stripping as in WelbevikLogin, with the same limit for
                            // arrays of more than one element.
                            json1 = json1.ToString().TrimEnd(']').TrimStart('[');
                        }
                        return json1;
                    }

                    return "error";
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Posts client, lower-cased username and group, department and record IDs to
        /// "checkrecordaccess/" and returns the deserialized reply untyped. A non-success status, a
        /// thrown exception and an empty body all give null, so callers cannot tell them apart.
        /// </summary>
        public async Task<object> CheckRecordAccess(string strClient, string strUsername, string strGroupID, string strDeptID, string strRecID)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string APIURL = App.Appconfig?.LiveAPIURL + "checkrecordaccess/";

                    var jObject = new JObject
                    {
                        { "client", strClient ?? string.Empty },
                        { "username", strUsername.ToLower() },
                        { "groupid", strGroupID ?? string.Empty },
                        { "deptid", strDeptID ?? string.Empty },
                        { "recordid", strRecID ?? string.Empty }
                    };
                    
                    jObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var body = new StringContent(jObject.ToString(), Encoding.UTF8, "application/json");
                    
                    HttpResponseMessage response = await client.PostAsync(new Uri(APIURL), body);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        // No bracket stripping happens here, so an array reply stays a Json.NET
                        // array for the caller to inspect.
                        object json1 = JsonConvert.DeserializeObject(responseBody, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                        return json1;
                    }
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Sends strFCMToken as the "deviceid" field and strDeviceOS as "deviceos" to "regdevice/".
        /// Its results follow the same null rules as CheckRecordAccess.
        /// </summary>
        public async Task<object> RegisterDevice(string strClient, string strUsername, string strFCMToken, string strDeviceOS)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string APIURL = App.Appconfig?.LiveAPIURL + "regdevice/";
                    
                    var jObject = new JObject
                    {
                        { "client", strClient ?? string.Empty },
                        { "username", strUsername.ToLower() },
                        { "deviceid", strFCMToken ?? string.Empty },
                        { "deviceos", strDeviceOS ?? string.Empty }
                    };
                    
                    jObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var body = new StringContent(jObject.ToString(), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(new Uri(APIURL), body);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        object json1 = JsonConvert.DeserializeObject(responseBody, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        return json1;
                    }

                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Posts lower-cased username, time zone and region to "signup/" and returns the reply's
        /// Json.NET text form. An empty body gives null through the ?. operator, while a
        /// non-success status or an exception gives "error".
        /// </summary>
        public async Task<string> SignUp(string strUsername, string strTimeZone, string strRegion)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string APIURL = App.Appconfig?.LiveAPIURL + "signup/";
                    
                    var jObject = new JObject
                    {
                        { "username", strUsername.ToLower() },
                        { "timezone", strTimeZone ?? string.Empty },
                        { "region", strRegion ?? string.Empty }
                    };
                    
                    jObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var body = new StringContent(jObject.ToString(), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(new Uri(APIURL), body);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        dynamic json1 = JsonConvert.DeserializeObject(responseBody, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                        return json1?.ToString();
                    }
                    return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }
        /// <summary>
        /// Sends the same three fields as SignUp to "googlesignup/", and its results follow the
        /// same rules.
        /// </summary>
        public async Task<string> GoogleSignUp(string strUsername, string strTimeZone, string strRegion)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string APIURL = App.Appconfig?.LiveAPIURL + "googlesignup/";
                    
                    var jObject = new JObject
                    {
                        { "timezone", strTimeZone ?? string.Empty },
                        { "username", strUsername.ToLower() },
                        { "region", strRegion ?? string.Empty }
                    };
                   
                    jObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var body = new StringContent(jObject.ToString(), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(new Uri(APIURL), body);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        dynamic json1 = JsonConvert.DeserializeObject(responseBody, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                        return json1?.ToString();
                    }
                    return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }
        /// <summary>
        /// Posts username and client to "getexpdate/". Unlike SignUp, it returns json1 without
        /// ?.ToString(), so a token reply depends on dynamic conversion to string, and an empty
        /// body comes back as null. A non-success status or an exception gives "error".
        /// </summary>
        public async Task<string> GetTrialStatus(string strUsername, string strClient)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string APIURL = App.Appconfig?.LiveAPIURL + "getexpdate/";
                    
                    var jObject = new JObject
                    {
                        { "username", strUsername.ToLower() },
                        { "client", strClient ?? string.Empty }
                    };
                    
                    jObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var body = new StringContent(jObject.ToString(), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(new Uri(APIURL), body);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        dynamic json1 = JsonConvert.DeserializeObject(responseBody, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                        return json1;
                    }
                    return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }
        /// <summary>
        /// Posts to "sendexptosales/" and discards the response. The status is never checked and
        /// every exception is swallowed, so the returned task completes normally whether or not the
        /// server accepted the request.
        /// </summary>
        public async Task SendClientExpiredEmailToSupport(string strUsername, string strClient)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string APIURL = App.Appconfig?.LiveAPIURL + "sendexptosales/";
                    
                    var jObject = new JObject
                    {
                        { "username", strUsername.ToLower() },
                        { "client", strClient ?? string.Empty }
                    };
                    
                    jObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var body = new StringContent(jObject.ToString(), Encoding.UTF8, "application/json");
                    
                    await client.PostAsync(new Uri(APIURL), body);

                    return;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same shape as SendClientExpiredEmailToSupport: it sends strProfilePic as "profilephoto"
        /// to "uploadprofilepic/", and the caller gets no signal of success or failure.
        /// </summary>
        public async Task UploadProfilePic(string strUsername, string strClient, string strProfilePic)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string APIURL = App.Appconfig?.LiveAPIURL + "uploadprofilepic/";
                    
                    var jObject = new JObject
                    {
                        { "username", strUsername.ToLower() },
                        { "client", strClient ?? string.Empty },
                        { "profilephoto", strProfilePic ?? string.Empty }
                    };
                    
                    jObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var body = new StringContent(jObject.ToString(), Encoding.UTF8, "application/json");
                    
                    await client.PostAsync(new Uri(APIURL), body);

                    return;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Looks up a client ID from the lower-cased username alone via "getclientidformsuser/". It
        /// returns the reply's text form, null for an empty body, or "error" on a non-success
        /// status or an exception.
        /// </summary>
        public async Task<string> GetMSUserClientID(string strUsername)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string APIURL = App.Appconfig?.LiveAPIURL + "getclientidformsuser/";
                    
                    var jObject = new JObject
                    {
                        { "username", strUsername.ToLower() }
                    };
                    
                    jObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var body = new StringContent(jObject.ToString(), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(new Uri(APIURL), body);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        dynamic json1 = JsonConvert.DeserializeObject(responseBody, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                        return json1?.ToString();
                    }

                    return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }
        /// <summary>
        /// Sends the new password with username and client to "updatepassword/", with the key built
        /// from the lower-cased username as in the other calls. Its results follow SignUp's rules.
        /// </summary>
        public async Task<string> ChangePassword(string strUsername, string strClient, string strPassword)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string APIURL = App.Appconfig?.LiveAPIURL + "updatepassword/";
                    
                    var jObject = new JObject
                    {
                        { "username", strUsername.ToLower() },
                        { "client", strClient ?? string.Empty },
                        { "password", strPassword ?? string.Empty }
                    };
                    
                    jObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var body = new StringContent(jObject.ToString(), Encoding.UTF8, "application/json");
                    
                    HttpResponseMessage response = await client.PostAsync(new Uri(APIURL), body);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        dynamic json1 = JsonConvert.DeserializeObject(responseBody, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                        return json1?.ToString();
                    }
                    return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }
        /// <summary>
        /// Posts user name, email, client and the cInfo object to "sendsignupclientsinfo/". Its
        /// results follow SignUp's rules: reply text, null for an empty body, otherwise "error".
        /// </summary>
        public async Task<string> SendSignupClientsInfo(SignClientsInfo cInfo, string strUsername, string strClient, string strUserEmail, string strUserFullName)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    var jObject = new JObject
                    {
                        { "username", strUsername.ToLower() },
                        { "client", strClient ?? string.Empty },
                        { "userfullname", strUserFullName ?? string.Empty },
                        { "useremail", strUserEmail ?? string.Empty }
                    };
                   
                    // The URL is built after the request fields here, which has no effect because
                    // it is only used at PostAsync.
                    string APIURL = App.Appconfig?.LiveAPIURL + "sendsignupclientsinfo/";
                    
                    jObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                   
                    // JObject.FromObject maps cInfo's properties with Json.NET's default
                    // serializer into a nested object. It is added after "key", so it is the last
                    // field in the body.
                    jObject.Add("clientinfo", JObject.FromObject(cInfo));
                    
                    var body = new StringContent(jObject.ToString(), Encoding.UTF8, "application/json");
                    
                    HttpResponseMessage response = await client.PostAsync(new Uri(APIURL), body);
                    
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        dynamic json1 = JsonConvert.DeserializeObject(responseBody, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                        return json1?.ToString();
                    }
                    return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }
        /// <summary>
        /// Asks "validateclientregion/" for a client's region record and deserializes it into
        /// ClientRegion. It returns null on a non-success status or on any exception, including a
        /// failed conversion. Its base URL comes from Config.AP_LiveAPIURL rather than
        /// App.Appconfig, so a missing Appconfig does not affect it.
        /// </summary>
        public async Task<ClientRegion> ValidateClientRegion(string strClientID)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var APIURL = Config.AP_LiveAPIURL + "validateclientregion/";
                    var jObject = new JObject
                    {
                        { "client", strClientID ?? string.Empty }
                    };
                    // The key encrypts the lower-cased client ID, while the "client" field keeps
                    // the caller's casing. A null client ID gets past the ?? above but throws
                    // here, so the method returns null.
                    jObject.Add("key", cryptographer.Encrypt(strClientID.ToLower(), Config.API));
                    var body = new StringContent(jObject.ToString(), Encoding.UTF8, "application/json");
                    // Added after the body is built but still before PostAsync, so the header is
                    // sent with the request.
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    // Only this method disposes the response message, through its own using block.
                    using (HttpResponseMessage response = await client.PostAsync(new Uri(APIURL), body))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var responseBody = await response.Content.ReadAsStringAsync();
                            dynamic json1 = JsonConvert.DeserializeObject(responseBody, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                            // Strips outer brackets without asking ValidateJSON, so both a bare
                            // object and a one-element array such as [{...}] map to one
                            // ClientRegion. Other shapes are left to Json.NET, and any exception
                            // it throws returns null.
                            return JsonConvert.DeserializeObject<ClientRegion>(json1.ToString().TrimEnd(']').TrimStart('['), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        }
                        // A non-success status returns null, the same value the catch returns.
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
