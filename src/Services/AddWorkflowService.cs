/*
 * Talks to the workflow API over HTTP: GetWFTemplates fetches the template list, and
 * InstallWorkflow asks the server to import a named workflow. Both post a JSON body holding the
 * username and a key made by encrypting the username with Config.API, to a URL built from
 * App.Appconfig.LiveAPIURL. Each call opens and disposes its own HttpClient. Failures come back as
 * sentinel values, null or "error", rather than as exceptions.
 */
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ZalriTix.Services
{
    public class AddWorkflowService : IAddWorkflowService
    {
        /// <summary>
        /// One Cryptography instance per service, created in the constructor and shared by both
        /// calls to produce the key field.
        /// </summary>
        private readonly Cryptography cryptographer;
        public AddWorkflowService()
        {
            cryptographer = new Cryptography();
        }
        public async Task<List<WorkflowTemplatesModel>> GetWFTemplates(string strUsername)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                        client.DefaultRequestHeaders.Add("accept", "application/json");
                        // If App.Appconfig is null, the URL is just "getworkflowlist/", a relative
                        // string. new Uri then throws, and the catch returns null.
                        string Get_URL = App.Appconfig?.LiveAPIURL + "getworkflowlist/";
                        JObject Param = new JObject { { "username", strUsername ?? "" } };
                        // Encrypt receives strUsername as passed, not the "" that the username
                        // field substitutes for null.
                        Param.Add("key", cryptographer.Encrypt(strUsername, Config.API));
                        var jsonString = new StringContent(Param.ToString(), Encoding.UTF8, "application/json");
                        HttpResponseMessage response = await client.PostAsync(new Uri(Get_URL), jsonString);
                        // The body is read before the status check, but only a success reply uses
                        // it.
                        string result1 = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            // Deserializing to object and back to text unwraps one level when the
                            // server sends the JSON as a quoted string, and otherwise just
                            // re-serializes it. Either way, JObject.Parse then requires a JSON
                            // object.
                            string Json = JsonConvert.DeserializeObject<Object>(result1).ToString();
                            JObject jObject = JObject.Parse(Json);
                            // A reply without Table1 makes the indexer return null, so ToString
                            // throws and the catch yields null. That is the same result a failed
                            // status gives.
                            return JsonConvert.DeserializeObject<List<WorkflowTemplatesModel>>(jObject["Table1"].ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        }
                        else
                            return null;
                }
            }
            catch (Exception)
            {
                // Callers get null for transport, parse and HTTP errors alike and cannot tell them
                // apart.
                return null;
            }
        }

        public async Task<string> InstallWorkflow(string strClient, string strUsername, string strWorkflowName)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string Get_URL = App.Appconfig?.LiveAPIURL + "importworkflow/";
                    // islookup is sent as the string "false", not as a JSON boolean.
                    JObject Param = new JObject
                    {
                        { "username", strUsername ?? "" },
                        { "client", strClient ?? "" },
                        { "workflowname", strWorkflowName ?? "" },
                        { "islookup", "false" }
                    };
                    Param.Add("key", cryptographer.Encrypt(strUsername, Config.API));
                    var jsonString = new StringContent(Param.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(Get_URL), jsonString);
                    string result1 = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        // The dynamic result is converted to string at runtime. A reply that is a
                        // JSON string comes back as its text, while an object or array reply fails
                        // the conversion and ends in the catch as "error".
                        string Json = JsonConvert.DeserializeObject<dynamic>(result1);
                        return Json;
                    }
                    else
                        return "error";
                }
            }
            catch (Exception)
            {
                // "error" is also what a non-success status returns, so a reply whose text is
                // exactly error cannot be told from a failure.
                return "error";
            }
        }
    }
}
