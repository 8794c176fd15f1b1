/*
 * Sends JSON POST requests to a remote API and turns the replies into models, strings or flags.
 * Each public method builds a body holding the client id, the lower-cased user name and a "key"
 * made by encrypting that name with the shared cryptographer. It posts that body to an endpoint
 * path appended to LiveAPIURL and parses the reply with Json.NET. The cryptographer is the only
 * state kept between calls, so the methods need no call order. No method lets an exception reach
 * the caller: a non-success status or any thrown exception becomes null, false or the string
 * "error", depending on the method.
 */
#region NameSpaces
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ZalriTix.Models;
using Newtonsoft.Json;
using ZalriTix.Interfaces;
using ZalriTix.Helpers;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
#endregion

namespace ZalriTix.Services
{
    public class PendingTaskService : IPendingTaskService
    {
        #region Initialize Cryptography
        /// <summary>
        /// Created once in the constructor and used by every method to build the "key" field, so
        /// all requests from one instance share it.
        /// </summary>
        private readonly Cryptography cryptographer;
        #endregion

        #region Class Constructor
        public PendingTaskService()
        {
            cryptographer = new Cryptography();
        }
        #endregion

        /// <summary>
        /// Returns the parsed list on a success status, or null on a failed status or any
        /// exception. A null user name makes ToLower throw, and the catch below turns that into
        /// null as well.
        /// </summary>
        public async Task<List<PendingTasksList>> GetPendingTask(string strUsername, string strClientID)
        {
            try
            {
                // Each call creates its own client and disposes it when the block ends, so no
                // headers or connections carry over between methods.
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    // If Appconfig is null, the URL is only "pendingrequestsjson/". That is not an
                    // absolute URI, so new Uri throws and the method returns null instead of
                    // posting.
                    string url = App.Appconfig?.LiveAPIURL + "pendingrequestsjson/";

                    JObject jobj = new JObject
                    {
                        { "client", strClientID },
                        { "username", strUsername.ToLower() }
                    };
                    // The key is derived from the lower-cased user name, the same form the
                    // username field is sent in.
                    jobj.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var content = new StringContent(jobj.ToString(), System.Text.Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(url), content);

                    if (response.IsSuccessStatusCode)
                    {
                        string ress = await response.Content.ReadAsStringAsync();
                        // The body is parsed twice. The first parse expects a JSON string whose
                        // text is itself the array, for example "\"[{...}]\"" becoming "[{...}]".
                        // The second parse, through dynamic dispatch, then reads that text into
                        // the list. A reply of any other shape makes the second call throw, and
                        // the method returns null.
                        dynamic apires = JsonConvert.DeserializeObject(ress);
                        dynamic x = JsonConvert.DeserializeObject<List<PendingTasksList>>(apires, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        return x;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reports whether the device logout call succeeded. The reply body is parsed but its value
        /// is never used, so true only means a success status with a body that parsed without
        /// throwing.
        /// </summary>
        public async Task<bool> ClearUserDetailsInDB(string strUsername, string strClientID, string strDeviceID)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string url = App.Appconfig?.LiveAPIURL + "devicelogout/";

                    JObject jobj = new JObject
                    {
                        { "client", strClientID },
                        { "username", strUsername.ToLower() },
                        { "device_id", strDeviceID }
                    };
                    jobj.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var content = new StringContent(jobj.ToString(), System.Text.Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(url), content);

                    if (response.IsSuccessStatusCode)
                    {
                        string ress = await response.Content.ReadAsStringAsync();
                        dynamic apires = JsonConvert.DeserializeObject(ress);
                        return true;
                    }
                    else
                    {
                        // A non-success status gives false, just as an exception does, so callers
                        // cannot tell the two apart.
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The returned value is the parsed reply converted to string at run time. That works when
        /// the body is a JSON string. A reply parsed into an object or array cannot convert, and
        /// the catch returns "error".
        /// </summary>
        public async Task<string> GetTrialStatus(string strUsername, string strClient)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string url = App.Appconfig?.LiveAPIURL + "getexpdate/";

                    JObject jobj = new JObject
                    {
                        { "username", strUsername.ToLower() },
                        { "client", strClient }
                    };
                    jobj.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var content = new StringContent(jobj.ToString(), System.Text.Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(url), content);

                    if (response.IsSuccessStatusCode)
                    {
                        string ress = await response.Content.ReadAsStringAsync();
                        dynamic apires = JsonConvert.DeserializeObject(ress, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        // If the reply is the literal string "error", it cannot be told apart from
                        // the failure value below.
                        return apires;
                    }
                    else
                    {
                        return "error";
                    }
                }
            }
            catch
            {
                return "error";
            }
        }

        /// <summary>
        /// Follows the same string-result pattern as GetTrialStatus. The record is selected by
        /// strID, sent as "id", and failure is reported as "error".
        /// </summary>
        public async Task<string> GetDetailsByQRID(string strUsername, string strClient, string strID)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string url = App.Appconfig?.LiveAPIURL + "getdetailsbyqrid/";

                    JObject jobj = new JObject
                    {
                        { "username", strUsername.ToLower() },
                        { "id", strID },
                        { "client", strClient }
                    };
                    jobj.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var content = new StringContent(jobj.ToString(), System.Text.Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(url), content);

                    if (response.IsSuccessStatusCode)
                    {
                        string ress = await response.Content.ReadAsStringAsync();
                        dynamic apires = JsonConvert.DeserializeObject(ress, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        return apires;
                    }
                    else
                    {
                        return "error";
                    }
                }
            }
            catch
            {
                return "error";
            }
        }

        /// <summary>
        /// The return type is object, so the parsed reply comes back in whatever shape the server
        /// sent. On failure the method returns the string "error", so callers must check for that
        /// string before they use the result as data.
        /// </summary>
        public async Task<object> CheckRecordAccess(string strUsername, string strClient, string strRecID, string strGroupID, string strDeptID)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string url = App.Appconfig?.LiveAPIURL + "checkrecordaccess/";

                    JObject jobj = new JObject
                    {
                        { "username", strUsername.ToLower() },
                        { "recordid", strRecID },
                        { "client", strClient },
                        { "groupid", strGroupID },
                        { "deptid", strDeptID }
                    };
                    jobj.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var content = new StringContent(jobj.ToString(), System.Text.Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(url), content);

                    if (response.IsSuccessStatusCode)
                    {
                        string ress = await response.Content.ReadAsStringAsync();
                        dynamic apires = JsonConvert.DeserializeObject(ress, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        return apires;
                    }
                    else
                    {
                        return "error";
                    }
                }
            }
            catch
            {
                return "error";
            }
        }

        /// <summary>
        /// Sends the password exactly as given. Only the user name is lower-cased and used for the
        /// key.
        /// </summary>
        public async Task<LoggedInUserDetails> GetUserPwdStatus(string strPwd, string strUsername, string strClient)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");

                    string url = App.Appconfig?.LiveAPIURL + "getuserdetails/";

                    JObject jobj = new JObject
                    {
                        { "password", strPwd },
                        { "username", strUsername.ToLower() },
                        { "client", strClient }
                    };
                    jobj.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var content = new StringContent(jobj.ToString(), System.Text.Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(url), content);

                    if (response.IsSuccessStatusCode)
                    {
                        string ress = await response.Content.ReadAsStringAsync();
                        dynamic apires = JsonConvert.DeserializeObject(ress, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        // The reply is expected to be an array holding one user object. Trimming
                        // the outer brackets turns "[{...}]" into "{...}" so it can be read as a
                        // single LoggedInUserDetails. An empty array "[]" trims to an empty string
                        // and gives no user.
                        dynamic x = JsonConvert.DeserializeObject<LoggedInUserDetails>(apires.ToString().TrimEnd(']').TrimStart('['), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        return x;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure gives null, including a reply that cannot be read as one object, so
                // callers treat null as "no details".
                return null;
            }
        }
    }

}
