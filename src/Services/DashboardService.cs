/*
 * Sends dashboard requests for a user and client to the live API and turns the replies into model
 * lists, a flag or a string. Every method follows the same pattern: build a JSON body with client
 * and username, add a key made by encrypting the lowercased username with Config.API through the
 * shared Cryptography instance, POST it to LiveAPIURL plus an endpoint path, then read the reply.
 * A non-success status or any exception inside a method yields null, or false for the logout call,
 * so these calls never throw to their callers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;


namespace ZalriTix.Services
{
    public class DashboardService : IDashboard
    {
        /// <summary>
        /// Created once per service and reused by every request to build the key field.
        /// </summary>
        private readonly Cryptography cryptographer;

        public DashboardService()
        {
            cryptographer = new Cryptography();
        }

        /// <summary>
        /// Posts to pendingrequestsjson/ and returns the pending tasks, or null on a non-success
        /// status, an exception, or a reply that is not a JSON-encoded string.
        /// </summary>
        public async Task<List<PendingTasksList>> GetPendingTask(string strUsername, string strClientID)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    // If App.Appconfig is null the URL is only the relative path, which new Uri
                    // rejects with an exception, so the method returns null.
                    var url = App.Appconfig?.LiveAPIURL + "pendingrequestsjson/";
                    // Json.NET accepts the single-quoted names and values; here the username goes
                    // into the body with its case unchanged, while the key below uses the
                    // lowercased form.
                    var values = JObject.Parse( "{'client':'" + strClientID + "','username':'" + strUsername + "'}" );
                    // ToLower throws on a null username, which lands in the catch and returns
                    // null.
                    values.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    var content = new System.Net.Http.StringContent(values.ToString(), Encoding.UTF8, "application/json");
                    var res = await client.PostAsync(new Uri(url), content);

                    if (res.IsSuccessStatusCode)
                    {
                        // The body is read in two passes: a JSON string such as "[{...}]" first
                        // becomes the plain text [{...}], which the next line parses into the
                        // list; if the body is a bare array instead, the dynamic call below cannot
                        // bind to the string overload, throws, and the catch returns null.
                        dynamic test = JsonConvert.DeserializeObject<Object>(await res.Content.ReadAsStringAsync());
                        // Null values in the items are skipped, so those properties keep their
                        // defaults.
                        var json = JsonConvert.DeserializeObject<List<PendingTasksList>>(test, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                        return json;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts client, username and device ID to devicelogout/; true means a success status and a
        /// body that parses as JSON, and false covers every other outcome.
        /// </summary>
        public async Task<Boolean> ClearUserDetailsInDB(string strUsername, string strClientID, string strDeviceID)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    var url = App.Appconfig?.LiveAPIURL + "devicelogout/";
                    var values = JObject.Parse("{'client':'" + strClientID + "','username':'" + strUsername + "','device_id':'" + strDeviceID + "'}");
                    values.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    var content = new System.Net.Http.StringContent(values.ToString(), Encoding.UTF8, "application/json");
                    var res = await client.PostAsync(new Uri(url), content);

                    if (res.IsSuccessStatusCode)
                    {
                        // The parsed value is not kept; this line only makes a non-JSON body
                        // throw, which turns the result into false.
                        var json = JsonConvert.DeserializeObject<Object>(await res.Content.ReadAsStringAsync());
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<List<WFList>> GetWorkflowlokkupList(string strUsername, string strClientID)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    var url = App.Appconfig?.LiveAPIURL + "getallworkflowlookuplist/";
                    // Unlike GetPendingTask, the username in the body is lowercased as well, so it
                    // matches the form used for the key.
                    var values = JObject.Parse("{'client':'" + strClientID + "','username':'" + strUsername.ToLower() + "'}");
                    values.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    var content = new System.Net.Http.StringContent(values.ToString(), Encoding.UTF8, "application/json");
                    var res = await client.PostAsync(new Uri(url), content);

                    if (res.IsSuccessStatusCode)
                    {
                        dynamic test = JsonConvert.DeserializeObject<Object>(await res.Content.ReadAsStringAsync());
                        // Same two-pass unwrap as GetPendingTask: the reply must be a JSON-encoded
                        // string holding the array of workflow lookup entries.
                        var json = JsonConvert.DeserializeObject<List<WFList>>(test, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                        return json;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts to getstarperformers/ and returns the list under the same rules as
        /// GetWorkflowlokkupList.
        /// </summary>
        public async Task<List<StarPerformers>> GetStarPerformersList(string strUsername, string strClientID)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    var url = App.Appconfig?.LiveAPIURL + "getstarperformers/";
                    var values = JObject.Parse("{'client':'" + strClientID + "','username':'" + strUsername.ToLower() + "'}");
                    values.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    var content = new System.Net.Http.StringContent(values.ToString(), Encoding.UTF8, "application/json");
                    var res = await client.PostAsync(new Uri(url), content);

                    if (res.IsSuccessStatusCode)
                    {
                        dynamic test = JsonConvert.DeserializeObject<Object>(await res.Content.ReadAsStringAsync());
                        var json = JsonConvert.DeserializeObject<List<StarPerformers>>(test, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                        return json;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the reply of gettopperformerspercentage/ as text rather than as a model.
        /// </summary>
        public async Task<string> GetTopPerformerPercentage(string strUsername, string strClientID)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    var url = App.Appconfig?.LiveAPIURL + "gettopperformerspercentage/";
                    var values = JObject.Parse("{'client':'" + strClientID + "','username':'" + strUsername.ToLower() + "'}");
                    values.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    var content = new System.Net.Http.StringContent(values.ToString(), Encoding.UTF8, "application/json");
                    var res = await client.PostAsync(new Uri(url), content);

                    if (res.IsSuccessStatusCode)
                    {
                        // A JSON string body such as "75" deserializes to the .NET string 75,
                        // which the return passes through as is; a bare number or object body
                        // fails the runtime conversion to string, and the catch returns null.
                        dynamic test = JsonConvert.DeserializeObject<Object>(await res.Content.ReadAsStringAsync());
                        return test;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
