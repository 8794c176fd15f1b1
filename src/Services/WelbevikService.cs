/*
 * Wraps JSON-over-HTTP calls to the application's live API and to Microsoft Graph, plus one
 * presigned S3 download. Most live API methods build a JObject of request fields, add a "key" made
 * by encrypting the lower-cased user name with Config.API, and POST it as UTF-8 JSON to
 * App.Appconfig.LiveAPIURL plus an endpoint path, either through GetData or through a short-lived
 * HttpClient of their own. Failures come back as return values instead of being thrown: depending
 * on the method a caller gets null, the string "error" or "access denied", so each caller must
 * check for every value its method can produce. The shared client field carries state across
 * calls: its accept header is set once, and InsertFileToOneDrive replaces its default
 * Authorization header, which then goes with later requests on that client that set none of their
 * own.
 */
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace ZalriTix.Services
{
    /// <summary>
    /// Holds one HttpClient for the life of the instance, alongside the per-call clients that
    /// several methods create and dispose themselves. The constructor takes no arguments, so every
    /// dependency is created inside the class rather than supplied.
    /// </summary>
    public class WelbevikService : IWelbevikService, IMSOfficeAuth
    {
        /// <summary>
        /// Used by GetFieldVersion and the four Graph methods. Every other HTTP method here opens
        /// its own client inside a using block, so headers set on this field reach only those five.
        /// </summary>
        private readonly HttpClient client;
        /// <summary>
        /// Produces the "key" field in every live API payload built here except ExternalAPI's, by
        /// encrypting the lower-cased user name with Config.API.
        /// </summary>
        private readonly Cryptography cryptographer;
        /// <summary>
        /// Supplies the S3 client and the link download behind DownloadFile, and the token lookup
        /// behind GetTokenSilent.
        /// </summary>
        private readonly CommonFunctions commFunction;

        public WelbevikService()
        {
            // Created once per instance. Requests sent through it pick up whatever default headers
            // are on it at the moment they are sent.
            client = new HttpClient();
            // Set once here so GetFieldVersion and the Graph calls ask for JSON without adding the
            // header on each request.
            client.DefaultRequestHeaders.Add("accept", "application/json");
            cryptographer = new Cryptography();
            commFunction = new CommonFunctions();
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strAddress"></param>
        /// <param name="strParam"></param>
        /// <returns></returns>
        public async Task<dynamic> GetData(string strAddress, StringContent strParam)
        {
            // Central POST helper behind the dynamic-returning API methods. It sends the prepared
            // content to strAddress on a fresh client and parses the reply with the non-generic
            // JsonConvert.DeserializeObject. A structured body becomes a JObject or JArray that
            // callers read dynamically, and a primitive body such as "\"done\"" becomes a plain
            // .NET value. A non-success status, an unparsable body, a relative address or a
            // network error all come back as null. For example, when App.Appconfig is null only
            // "processstages/" reaches new Uri, which throws and is caught here.
            try
            {
                // The client is created and disposed within this call, so the header added below
                // affects only this one request.
                using (var httpClient = new System.Net.Http.HttpClient())
                {

                    httpClient.DefaultRequestHeaders.Add("accept", "application/json");
                    // The content is built and owned by the caller. Disposing the response here
                    // does not change what the method returns, because the body is fully read and
                    // parsed first.
                    using (var response = await httpClient.PostAsync(new Uri(strAddress), strParam))
                    {
                        // Only 2xx statuses are read. Any other status drops the body and yields
                        // null, exactly like a thrown failure.
                        if (response.IsSuccessStatusCode)
                        {
                            var jsonString = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync(), new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
                            return jsonString;
                        }
                        else
                            return null;
                    }

                }
            }
            catch (Exception)
            {
                // Every exception is swallowed, so a caller cannot tell a network failure from a
                // rejected request or a malformed reply: all surface as null.
                return null;
            }
        }

        /// <summary>
        /// Fetches the workflow lookup list for a client and user as typed WFList objects, posting
        /// on its own client instead of going through GetData. Returns null on a non-success
        /// status, on any exception, and when the reply cannot be turned into the list.
        /// </summary>
        public async Task<List<WFList>> GetWorkflowlokkupList(string strUsername, string strClientID)
        {
            try
            {
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("accept", "application/json");
                    // If App.Appconfig is null, the ?. yields null and the concatenation leaves
                    // only the relative path. new Uri then throws, and the catch returns null.
                    string actionurl = App.Appconfig?.LiveAPIURL + "getallworkflowlookuplist/";
                    JObject jss = new JObject
                    {
                        { "client", strClientID },
                        { "username", strUsername.ToLower() }
                    };
                    // The user name is lower-cased both in the "username" field and before
                    // encryption, so the field and the key are built from the same text. A null
                    // strUsername throws at ToLower inside the initializer, and the method returns
                    // null.
                    jss.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    
                    // UTF-8 with an application/json media type is the body format every live API
                    // call in this class uses.
                    var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                    // A transport failure or timeout throws out of PostAsync and ends in the
                    // catch, not in the else branch.
                    using (var response = await httpClient.PostAsync(new Uri(actionurl), content))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // The body is read in two passes. The first turns a JSON-encoded
                            // string body into a .NET string; for example, "\"[{...}]\"" becomes
                            // [{...}]. That text is then bound at run time to the typed
                            // DeserializeObject<List<WFList>> overload and parsed into the list. A
                            // body of any other shape does not bind to the string overload, so it
                            // ends in the catch's null.
                            var jsonString = JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                            return JsonConvert.DeserializeObject<List<WFList>>(jsonString, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
                        }
                        else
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
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strUsername"></param>
        /// <param name="strDeptID"></param>
        /// <param name="strLevel"></param>
        /// <returns></returns>
        public async Task<dynamic> GetGroupList(string strUsername, string strDeptID, string strLevel, string strClientID)
        {
            try
            {
                // Posts to processstages/ with the user's department and level. The reply comes
                // back untyped from GetData.
                string actionurl = App.Appconfig?.LiveAPIURL + "processstages/";

                // Values are passed through unchecked: a null strLevel or strDeptID is serialized
                // as a JSON null rather than dropped.
                JObject jss = new JObject
                {
                    { "client", strClientID },
                    { "username", strUsername.ToLower() },
                    { "level", strLevel },
                    { "deptid", strDeptID }
                };

                jss.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                // GetData catches all of its own failures, so this await does not throw; a failed
                // post shows up here as a null result.
                return await GetData(actionurl, content);
            }
            catch (Exception)
            {
                // Reached only when building the request throws, for example on a null
                // strUsername.
                return null;
            }
        }
        
        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strClientID"></param>
        /// <param name="strUserName"></param>
        /// <param name="strSearch"></param>
        /// <param name="strGrpID"></param>
        /// <returns></returns>
        public async Task<dynamic> GetGroupRecordsList(string strUsername, string strClientID, string strSearch, string strGrpID)
        {
            try
            {
                // Fetches the records of one group, filtered by the caller's search text.
                string actionurl = App.Appconfig?.LiveAPIURL + "getgrouprecordslist/";

                // strSearch is forwarded as given, so an empty search is sent as "" and a null one
                // as JSON null, rather than being omitted.
                JObject jss = new JObject
                {
                    { "client", strClientID },
                    { "username", strUsername.ToLower() },
                    { "grpid", strGrpID },
                    { "search", strSearch }
                };

                jss.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                return await GetData(actionurl, content);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strClient"></param>
        /// <param name="strUsername"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strIsAdd"></param>
        /// <param name="strPublic"></param>
        /// <param name="strTimeZoneName"></param>
        /// <param name="strDeptID"></param>
        /// <returns></returns>
        public async Task<dynamic> GetFieldDetails(string strClient, string strUsername, string strGroupID, string strIsAdd, string strPublic, string strTimeZoneName,string strDeptID)
        {
            try
            {
                // Requests the field layout for a group, passing the add/edit flag, the public
                // flag, the time zone name and the department as the strings the caller supplies.
                string actionurl = App.Appconfig?.LiveAPIURL + "fielddetailv5/";

                JObject jss = new JObject
                {
                    { "client", strClient },
                    { "username", strUsername.ToLower() },
                    { "groupid", strGroupID },
                    { "isadd", strIsAdd },
                    { "publicform", strPublic },
                    { "timezonename", strTimeZoneName },
                    { "deptid", strDeptID }
                };

                jss.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                // Any failure of the post itself comes back as GetData's null. The catch below
                // only covers failures while building the request.
                return await GetData(actionurl, content);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strClient"></param>
        /// <param name="strUsername"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strRecID"></param>
        /// <param name="strIDList"></param>
        /// <param name="strTimeZoneName"></param>
        /// <returns></returns>
        public async Task<dynamic> GetRecordDetails(string strClient, string strUsername, string strGroupID, string strRecID, string strIDList, string strTimeZoneName, string strDateFormat)
        {
            try
            {
                // Unlike GetFieldDetails, this sends recid, idlist and dateformat and no
                // department. Both go through GetData, so both follow its null-on-failure rule.
                string actionurl = App.Appconfig?.LiveAPIURL + "requestdetailsnew2/";

                JObject jss = new JObject
                {
                    { "client", strClient },
                    { "username", strUsername.ToLower() },
                    { "groupid", strGroupID },
                    { "recid", strRecID },
                    { "idlist", strIDList },
                    { "timezonename", strTimeZoneName },
                    { "dateformat", strDateFormat }
                };

                jss.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                return await GetData(actionurl, content);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strRecID"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strFileName"></param>
        /// <param name="strUsername"></param>
        /// <param name="strClient"></param>
        /// <returns></returns>
        public async Task<List<AttachmentFields>> GetFileVersions(string strRecID, string strGroupID, string strFileName, string strUsername, string strClient)
        {
            try
            {
                // Posts on its own client and returns a typed List<AttachmentFields>, reading the
                // body in the same two passes as GetWorkflowlokkupList.
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("accept", "application/json");
                    string actionurl = App.Appconfig?.LiveAPIURL + "getfileversionsjson/";
                    // The file is identified by record, group and file name together. The client
                    // id is sent under "client", which is the key most other payloads here also
                    // use.
                    JObject jss = new JObject
                    {
                        { "recid", strRecID },
                        { "groupid", strGroupID },
                        { "filename", strFileName },
                        { "username", strUsername.ToLower() },
                        { "client", strClient }
                    };

                    jss.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                    using (var response = await httpClient.PostAsync(new Uri(actionurl), content))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var jsonString = JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                            // This typed parse only succeeds if the first pass produced a string
                            // holding the array's JSON. Any other shape ends in the catch's null.
                            return JsonConvert.DeserializeObject<List<AttachmentFields>>(jsonString, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });

                        }
                        else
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
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strRecID"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strComment"></param>
        /// <param name="strUsername"></param>
        /// <returns></returns>
        public async Task<List<CommentFields>> InsertComment(string strRecID, string strGroupID, string strComment, string strUsername)
        {
            try
            {
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("accept", "application/json");
                    string actionurl = App.Appconfig?.LiveAPIURL + "commentsjson/";
                    // Posts a new comment and reads the reply as the comment list it returns.
                    JObject jss = new JObject
                    {
                        { "username", strUsername.ToLower() },
                        { "recid", strRecID },
                        { "comment", strComment ?? "" },
                        { "groupid", strGroupID }
                    };
                    jss.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                    using (var response = await httpClient.PostAsync(new Uri(actionurl), content))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var jsonString = JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                            // Same two-pass read as GetFileVersions, here into
                            // List<CommentFields>.
                            return JsonConvert.DeserializeObject<List<CommentFields>>(jsonString, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });

                        }
                        else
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
        /// Returns error if the request fails
        /// </summary>
        /// <param name="strClientID"></param>
        /// <param name="strRecID"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strUniqueValue"></param>
        /// <param name="strUniqueField"></param>
        /// <param name="strPublic"></param>
        /// <param name="strUsername"></param>
        /// <returns></returns>
        public async Task<string> CheckUnique(string strClientID, string strRecID, string strGroupID, string strUniqueValue, string strUniqueField, string strPublic, string strUsername)
        {
            try
            {

                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("accept", "application/json");
                    // Asks checkuniquejson/ whether strUniqueValue is free for strUniqueField
                    // within the record's group. The server's answer is returned as text, and
                    // "error" is returned for a non-success status or any exception, so a caller
                    // has to compare against "error" and not only test for null.
                    string actionurl = App.Appconfig?.LiveAPIURL + "checkuniquejson/";
                    JObject jss = new JObject
                    {
                        { "client", strClientID },
                        { "id", strRecID },
                        { "groupid", strGroupID },
                        { "publicform", strPublic },
                        { "value", strUniqueValue },
                        { "field", strUniqueField },
                        { "username", strUsername.ToLower() }
                    };
                    jss.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                    // This request goes through the httpClient created in the using block, so it
                    // carries only the headers set on that client.
                    using (var response = await httpClient.PostAsync(new Uri(actionurl), content))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            string jsonResult = await response.Content.ReadAsStringAsync();


                            // The body must be a JSON string literal: "\"ok\"" deserializes to ok,
                            // and the body null gives a null result. An object or array body makes
                            // DeserializeObject<string> throw, and the catch returns "error".
                            return JsonConvert.DeserializeObject<string>(jsonResult);
                        }
                        else
                            return "error";
                    }

                }
            }
            catch (Exception)
            {
                return "error";
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="fval"></param>
        /// <param name="strClientID"></param>
        /// <param name="strUserName"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strPublic"></param>
        /// <param name="strIsDraft"></param>
        /// <param name="strTimeZoneName"></param>
        /// <param name="strDateFormat"></param>
        /// <param name="strDeptID"></param>
        /// <returns></returns>
        public async Task<dynamic> SaveRecord(FieldValues fval, string strClientID, string strUserName, string strGroupID, string strPublic, string strIsDraft, string strTimeZoneName, 
                                              string strDateFormat, string strDeptID, string strGroupName)
        {

            // Creates a record. The scalar fields and the key are built first, then the whole
            // FieldValues object is nested under "fieldvalues", and the request goes through
            // GetData.
            try
            {
                // This payload uses "clientid" and "public" where other calls here use "client"
                // and "publicform".
                JObject jss = new JObject
                {
                    { "clientid", strClientID },
                    { "groupid", strGroupID },
                    { "username", strUserName.ToLower() },
                    { "public", strPublic },
                    { "isdraft", strIsDraft },
                    { "timezonename", strTimeZoneName },
                    { "dateformat", strDateFormat },
                    { "deptid", strDeptID },
                    { "groupname", strGroupName }
                };

                jss.Add("key", cryptographer.Encrypt(strUserName.ToLower(), Config.API));

                // JObject.FromObject serializes fval into a nested object. A null fval, or one
                // that does not serialize to a JSON object, throws, and the catch returns "error".
                jss.Add("fieldvalues", JObject.FromObject(fval));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                string actionurl = App.Appconfig?.LiveAPIURL + "saverecordnew2/";

                // A failed post yields GetData's null, while a failure while building the request
                // yields "error", so callers must handle both.
                return await GetData(actionurl, content);
            }
            catch (Exception ex)
            {
                return "error";
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="fValues"></param>
        /// <param name="strClientID"></param>
        /// <param name="strUserName"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strPublic"></param>
        /// <param name="strIsDraft"></param>
        /// <param name="strRecID"></param>
        /// <param name="strOpenTime"></param>
        /// <param name="strTimeZoneName"></param>
        /// <param name="strDateFormat"></param>
        /// <param name="strDeptID"></param>
        /// <returns></returns>
        public async Task<dynamic> UpdateRecord(FieldValues fValues, string strClientID, string strUserName, string strGroupID, string strPublic, string strIsDraft, string strRecID, 
                                                string strOpenTime, string strTimeZoneName, string strDateFormat, string strDeptID, string strGroupName)
        {
            // Same request shape as SaveRecord plus recid and opentime, posted to
            // updaterecordnew2/. opentime is passed through as the caller's string.
            try
            {
                JObject jss = new JObject
                {
                    { "clientid", strClientID },
                    { "groupid", strGroupID },
                    { "username", strUserName.ToLower() },
                    { "public", strPublic },
                    { "isdraft", strIsDraft },
                    { "recid", strRecID },
                    { "opentime", strOpenTime },
                    { "timezonename", strTimeZoneName },
                    { "dateformat", strDateFormat },
                    { "deptid", strDeptID },
                    { "groupname", strGroupName }
                };


                jss.Add("key", cryptographer.Encrypt(strUserName.ToLower(), Config.API));

                // Nested the same way as in SaveRecord, and it throws the same way for a null or
                // non-object fValues.
                jss.Add("fieldvalues", JObject.FromObject(fValues));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                string actionurl = App.Appconfig?.LiveAPIURL + "updaterecordnew2/";

                return await GetData(actionurl, content);
            }
            catch (Exception ex)
            {
                // Returns "error" only for exceptions raised before the post, such as a null
                // strUserName or fValues. A post that fails inside GetData returns null instead.
                return "error";
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strValue"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strFieldName"></param>
        /// <param name="strClient"></param>
        /// <param name="strUserName"></param>
        /// <returns></returns>
        public async Task<dynamic> GetLookUpValues(string strValue, string strGroupID, string strFieldName, string strClient, string strUserName)
        {
            try
            {

                // The three lookup methods build an identical payload (groupid, val, client,
                // fieldname, username, key) and differ only in endpoint: lookupvaluesjson/,
                // getlookupvaluesmultiline/ and getalllookupvaluesjson/.
                JObject jss = new JObject
                {
                    { "groupid", strGroupID },
                    { "val", strValue },
                    { "client", strClient },
                    { "fieldname", strFieldName },
                    { "username", strUserName.ToLower() }
                };

                jss.Add("key", cryptographer.Encrypt(strUserName.ToLower(), Config.API));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                string actionurl = App.Appconfig?.LiveAPIURL + "lookupvaluesjson/";

                return await GetData(actionurl, content);
            }
            catch (Exception)
            {
                // Unlike SaveRecord or DeleteFile, a build failure here returns null, the same
                // value as a failed post.
                return null;
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strValue"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strFieldName"></param>
        /// <param name="strClient"></param>
        /// <param name="strUserName"></param>
        /// <returns></returns>
        public async Task<dynamic> GetLookUpMultiLineValues(string strValue, string strGroupID, string strFieldName, string strClient, string strUserName)
        {
            try
            {

                // Same payload as GetLookUpValues; only the endpoint below differs.
                JObject jss = new JObject
                {
                    { "groupid", strGroupID },
                    { "val", strValue },
                    { "client", strClient },
                    { "fieldname", strFieldName },
                    { "username", strUserName.ToLower() }
                };

                jss.Add("key", cryptographer.Encrypt(strUserName.ToLower(), Config.API));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                string actionurl = App.Appconfig?.LiveAPIURL + "getlookupvaluesmultiline/";

                return await GetData(actionurl, content);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strValue"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strFieldName"></param>
        /// <param name="strClient"></param>
        /// <param name="strUserName"></param>
        /// <returns></returns>
        public async Task<dynamic> GetAllLookUpValues(string strValue, string strGroupID, string strFieldName, string strClient, string strUserName)
        {
            try
            {

                // Same payload as GetLookUpValues; the value in strValue is still sent, even
                // though this endpoint returns the full set.
                JObject jss = new JObject
                {
                    { "groupid", strGroupID },
                    { "val", strValue },
                    { "client", strClient },
                    { "fieldname", strFieldName },
                    { "username", strUserName.ToLower() }
                };

                jss.Add("key", cryptographer.Encrypt(strUserName.ToLower(), Config.API));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                string actionurl = App.Appconfig?.LiveAPIURL + "getalllookupvaluesjson/";

                return await GetData(actionurl, content);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strFileID"></param>
        /// <param name="strFileName"></param>
        /// <param name="strFileFlag"></param>
        /// <param name="strUserName"></param>
        /// <param name="strClient"></param>
        /// <returns></returns>
        public async Task<dynamic> DeleteFile(string strFileID, string strFileName, string strFileFlag, string strUserName, string strClient)
        {
            try
            {
                // Identifies the file by id and name, together with a flag passed through as text.
                // The untyped reply from GetData is returned.
                JObject jss = new JObject
                {
                    { "fileid", strFileID },
                    { "filename", strFileName },
                    { "flag", strFileFlag },
                    { "username", strUserName.ToLower() },
                    { "client", strClient }
                };

                jss.Add("key", cryptographer.Encrypt(strUserName.ToLower(), Config.API));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                string actionurl = App.Appconfig?.LiveAPIURL + "deletefile/";

                return await GetData(actionurl, content);
            }
            catch (Exception ex)
            {
                // An exception while building the request yields "error", while a failed post
                // still yields GetData's null.
                return "error";
            }
        }

        /// <summary>
        /// Returns access denied or error if the download fails
        /// </summary>
        /// <param name="strFileID"></param>
        /// <param name="strFileName"></param>
        /// <param name="strFilePath"></param>
        /// <param name="strUserName"></param>
        /// <returns></returns>
        public async Task<string> DownloadFile(string strFileID, string strFileName, string strFilePath, string strUserName)
        {
            try
            {
                // Builds an S3 client, signs a GET link for the object stored at strFilePath, then
                // passes that link and strFileName to commFunction.DownloadFileFromURI and returns
                // its string result.
                var amazonClient = commFunction.ConfigureS3Client();

                var request = new Amazon.S3.Model.GetPreSignedUrlRequest()
                {
                    BucketName = App.Appconfig?.BucketName,
                    Key = strFilePath,
                    Expires = DateTime.Now.AddMinutes(5),
                    // The link takes the scheme of the configured S3 address (plain http for the stand-in).
                    Protocol = Config.S3ServiceURL.StartsWith("http:") ? Amazon.S3.Protocol.HTTP : Amazon.S3.Protocol.HTTPS
                };

                // Signing happens in the SDK without contacting S3, so a missing object or bucket
                // only shows up when the link is fetched.
                string url = amazonClient.GetPreSignedURL(request);

                // The result of this method on success is whatever string the download helper
                // returns.
                return await commFunction.DownloadFileFromURI(url, strFileName);
            }
            catch (Exception ex)
            {
                // Any exception whose message contains "denied" in any letter case becomes "access
                // denied". For example, "Access Denied" lowercases to "access denied" and matches.
                // Every other exception becomes "error".
                if (ex.Message.ToLower().Contains("denied"))
                {
                     return "access denied";
                }
                else
                    return "error";
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strClientID"></param>
        /// <param name="strUserName"></param>
        /// <returns></returns>
        public async Task<dynamic> GetEmployeeNo(string strClientID, string strUserName)
        {
            try
            {
                // Sends only client, username and key to getemployeeno/, and returns the untyped
                // reply from GetData.
                JObject jss = new JObject
                {
                    { "client", strClientID },
                    { "username", strUserName.ToLower() }
                };

                jss.Add("key", cryptographer.Encrypt(strUserName.ToLower(), Config.API));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                string actionurl = App.Appconfig?.LiveAPIURL + "getemployeeno/";

                return await GetData(actionurl, content);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strRecID"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strFileName"></param>
        /// <param name="strFilePath"></param>
        /// <param name="strEncKey"></param>
        /// <param name="strUsername"></param>
        /// <param name="strIsOffice"></param>
        /// <param name="strClient"></param>
        /// <param name="strIsGoogle"></param>
        /// <returns></returns>
        public async Task<dynamic> GetUploadedFiles(string strRecID, string strGroupID, string strFileName, string strFilePath, string strEncKey, 
            string strUsername, string strIsOffice, string strClient, string strIsGoogle)
        {
            try
            {
                // Posts file details to insfile/. The record id is sent under "lineid", driveid
                // and description are always empty strings, and strEncKey travels as "enckey"
                // alongside the office and Google flags, all as the caller's strings.
                JObject jss = new JObject
                {
                    { "groupid", strGroupID },
                    { "lineid", strRecID },
                    { "filename", strFileName },
                    { "filepath", strFilePath },
                    { "isgoogle", strIsGoogle },
                    { "driveid", "" },
                    { "username", strUsername.ToLower() },
                    { "isoffice", strIsOffice },
                    { "description", "" },
                    { "enckey", strEncKey },
                    { "client", strClient }
                };

                jss.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                string actionurl = App.Appconfig?.LiveAPIURL + "insfile/";

                // Returns GetData's untyped reply, or null if the post fails or the request cannot
                // be built.
                return await GetData(actionurl, content);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strRecID"></param>
        /// <param name="strCategory"></param>
        /// <param name="strProduct_Type"></param>
        /// <param name="strProduct_Name"></param>
        /// <param name="strProduct_Code"></param>
        /// <param name="strQuantity"></param>
        /// <param name="strLocation"></param>
        /// <param name="strUsername"></param>
        /// <param name="strClient"></param>
        /// <returns></returns>
        public async Task<dynamic> ValidateInventoryBalance(string strRecID, string strCategory, string strProduct_Type, string strProduct_Name, 
                                                            string strProduct_Code, string strQuantity, string strLocation, string strUsername, string strClient)
        {
            try
            {
                // Field names here use underscores (record_id, product_type, product_name,
                // product_code), unlike the other payloads. quantity is sent as the caller's
                // string, not as a JSON number; for example, "5" goes out as "5".
                JObject jss = new JObject
                {
                    { "record_id", strRecID },
                    { "category", strCategory },
                    { "product_type", strProduct_Type },
                    { "product_name", strProduct_Name },
                    { "product_code", strProduct_Code },
                    { "quantity", strQuantity },
                    { "location", strLocation },
                    { "client", strClient },
                    { "username", strUsername.ToLower() }
                };

                jss.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                string actionurl = App.Appconfig?.LiveAPIURL + "verifyproductinventory/";

                // Returns the untyped reply from verifyproductinventory/, or null on any failure.
                return await GetData(actionurl, content);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strRecID"></param>
        /// <param name="strLocation"></param>
        /// <param name="strUsername"></param>
        /// <param name="strClient"></param>
        /// <returns></returns>
        public async Task<List<InventoryListModel>> GetInventoryList(string strRecID, string strLocation, string strUsername, string strClient)
        {
            try
            {
                // Same post-and-parse pattern as GetFileVersions, but the payload uses "recordid"
                // and the reply is read into List<InventoryListModel>.
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    JObject jss = new JObject
                    {
                        { "recordid", strRecID },
                        { "location", strLocation },
                        { "client", strClient },
                        { "username", strUsername.ToLower() }
                    };

                    jss.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                    var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                    // Added after the payload is built; the header only has to be in place before
                    // PostAsync is called.
                    httpClient.DefaultRequestHeaders.Add("accept", "application/json");
                    string actionurl = App.Appconfig?.LiveAPIURL + "getproductinventorylist/";

                    using (var response = await httpClient.PostAsync(new Uri(actionurl), content))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var jsonString = JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                            // Same two-pass read as GetWorkflowlokkupList: the first parse must
                            // yield the array's JSON as a string.
                            return JsonConvert.DeserializeObject<List<InventoryListModel>>(jsonString, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });

                        }
                        else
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
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strRecID"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strClient"></param>
        /// <param name="strUserName"></param>
        /// <returns></returns>
        public async Task<dynamic> DeleteRecord(string strRecID, string strGroupID, string strClient, string strUserName)
        {
            try
            {
                // Posts the group and record ids to deleterecord/. A failed post gives the caller
                // GetData's null, and an exception while building the request gives "error".
                JObject jss = new JObject
                {
                    { "groupid", strGroupID },
                    { "recordid", strRecID },
                    { "client", strClient },
                    { "username", strUserName.ToLower() }
                };

                jss.Add("key", cryptographer.Encrypt(strUserName.ToLower(), Config.API));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                string actionurl = App.Appconfig?.LiveAPIURL + "deleterecord/";

                return await GetData(actionurl, content);
            }
            catch (Exception)
            {
                return "error";
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strRecID"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strClient"></param>
        /// <param name="strUserName"></param>
        /// <param name="strTimeZoneName"></param>
        /// <param name="strDateFormat"></param>
        /// <returns></returns>
        public async Task<dynamic> CloneRecord(string strRecID, string strGroupID, string strClient, string strUserName, string strTimeZoneName,
                                               string strDateFormat)
        {
            try
            {
                // Sends the time zone name and date format along with the ids to clonerecord/. It
                // returns the same way as DeleteRecord: null from a failed post, "error" from a
                // build failure.
                JObject jss = new JObject
                {
                    { "groupid", strGroupID },
                    { "recordid", strRecID },
                    { "client", strClient },
                    { "username", strUserName.ToLower() },
                    { "timezonename", strTimeZoneName },
                    { "dateformat", strDateFormat }
                };

                jss.Add("key", cryptographer.Encrypt(strUserName.ToLower(), Config.API));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                string actionurl = App.Appconfig?.LiveAPIURL + "clonerecord/";

                return await GetData(actionurl, content);
            }
            catch (Exception)
            {
                return "error";
            }
        }

        /// <summary>
        /// Returns error if the request fails
        /// </summary>
        /// <param name="strRecID"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strOTMNo"></param>
        /// <param name="strUniqueField"></param>
        /// <param name="strUniqueFieldValue"></param>
        /// <param name="strClient"></param>
        /// <param name="strUserName"></param>
        /// <returns></returns>
        public async Task<dynamic> CheckUniqueOTM(string strRecID, string strGroupID, string strOTMNo, string strUniqueField, string strUniqueFieldValue, string strClient, string strUserName)
        {

            try
            {

                using (var httpClient = new HttpClient())
                {
                    // Checks a field value against otmno within the record's group via
                    // checkuniqueinotm/. The declared type is dynamic, but every path returns a
                    // string or null.
                    JObject jss = new JObject
                    {
                        { "groupid", strGroupID },
                        { "recordid", strRecID },
                        { "otmno", strOTMNo },
                        { "field", strUniqueField },
                        { "fieldvalue", strUniqueFieldValue },
                        { "client", strClient },
                        { "username", strUserName.ToLower() }
                    };

                    jss.Add("key", cryptographer.Encrypt(strUserName.ToLower(), Config.API));

                    var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Add("accept", "application/json");
                    string actionurl = App.Appconfig?.LiveAPIURL + "checkuniqueinotm/";

                    using (var response = await httpClient.PostAsync(new Uri(actionurl), content))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            string jsonResult = await response.Content.ReadAsStringAsync();

                            // As in CheckUnique, only a JSON string body can be read. Anything
                            // else throws, and the catch returns "error".
                            return JsonConvert.DeserializeObject<string>(jsonResult);
                        }
                        else
                            return "error";
                    }
                }
            }
            catch (Exception ex)
            {
                return "error";
            }
        }

        /// <summary>
        /// Returns null if the data is invalid
        /// </summary>
        /// <param name="strClient"></param>
        /// <param name="strUsername"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strIsAdd"></param>
        /// <param name="strPublic"></param>
        /// <param name="strFieldVersion"></param>
        /// <returns></returns>
        public async Task<dynamic> GetFieldVersion(string strClient, string strUsername, string strGroupID, string strIsAdd, string strPublic, string strFieldVersion)
        {
            try
            {
                // Sends through the shared client instead of a per-call one. The constructor's
                // accept header therefore applies, and so does any default Authorization header
                // that InsertFileToOneDrive left on that client.
                string actionurl = App.Appconfig?.LiveAPIURL + "getfieldversion/";

                JObject jss = new JObject
                {
                    { "client", strClient },
                    { "username", strUsername.ToLower() },
                    { "groupid", strGroupID },
                    { "isadd", strIsAdd },
                    { "publicform", strPublic },
                    { "fieldversion", strFieldVersion }
                };

                jss.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));

                var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                // The content is posted through the field client; nothing here sets or clears its
                // default headers.
                using (var response = await client.PostAsync(new Uri(actionurl), content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        string jsonResult = await response.Content.ReadAsStringAsync();

                        // Only a JSON string body can be read here; an object body throws into the
                        // catch.
                        return JsonConvert.DeserializeObject<string>(jsonResult);
                    }
                    else
                        return "error";
                }
            }
            catch (Exception)
            {
                // An exception returns null, while a non-success status returns "error", so
                // callers must treat both as failure.
                return null;
            }
        }

        /// <summary>
        /// Returns error if the request fails
        /// </summary>
        /// <param name="strRecID"></param>
        /// <param name="strGroupID"></param>
        /// <param name="strDeptName"></param>
        /// <param name="strPrintFlag"></param>
        /// <param name="strClient"></param>
        /// <param name="strUserName"></param>
        /// <param name="strTimezoneName"></param>
        /// <param name="strDateFormat"></param>
        /// <returns></returns>
        public async Task<dynamic> RecordPDFExport(string strRecID, string strGroupID, string strDeptName, string strPrintFlag, string strClient, string strUserName, 
                                             string strTimezoneName, string strDateFormat, string strLogo)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // Carries the print flag, department name and logo along with the date and
                    // zone settings, all as the caller's strings.
                    JObject jss = new JObject
                    {
                        { "groupid", strGroupID },
                        { "recordid", strRecID },
                        { "deptname", strDeptName },
                        { "printflag", strPrintFlag },
                        { "client", strClient },
                        { "username", strUserName.ToLower() },
                        { "timezonename", strTimezoneName },
                        { "dateformat", strDateFormat },
                        { "logo", strLogo }
                    };

                    jss.Add("key", cryptographer.Encrypt(strUserName.ToLower(), Config.API));

                    var content = new StringContent(jss.ToString(), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Add("accept", "application/json");
                    string actionurl = App.Appconfig?.LiveAPIURL + "recordpdfexportnew2/";

                    using (var response = await httpClient.PostAsync(new Uri(actionurl), content))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            string jsonResult = await response.Content.ReadAsStringAsync();

                            // The reply is read as a single JSON string. A non-string body throws,
                            // and the catch returns "error".
                            return JsonConvert.DeserializeObject<string>(jsonResult);
                        }
                        else
                            return "error";
                    }
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }


        /// <summary>
        /// Returns error if the request fails
        /// </summary>
        /// <param name="API_Details"></param>
        /// <param name="strInputValue"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<dynamic> ExternalAPI(WebAPIFields API_Details, string strInputValue, string url)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                  // Hands the target url, the caller's parameter text, and the header, output and
                  // type settings from API_Details to getdatafromwebapi/ instead of calling the
                  // target itself. No username or key is added, unlike the other live API calls
                  // here. A null API_Details throws at the first property read, and the catch
                  // returns "error".
                  var content = new StringContent(new JObject
                  {
                      { "url", url },
                      { "paramkeyvals", strInputValue },
                      { "headerkey", Convert.ToString(API_Details.Header_Key) },
                      { "headerval", Convert.ToString(API_Details.Header_Value) },
                      { "outputfields", Convert.ToString(API_Details.Output_Key) },
                      { "type", Convert.ToString(API_Details.Type) },
                      { "outputkeyvals", Convert.ToString(API_Details.Output_Value) },
                      { "outputfieldtypes", Convert.ToString(API_Details.Output_Key_Field_Type) }
                  }.ToString(), Encoding.UTF8, "application/json");

                    httpClient.DefaultRequestHeaders.Add("accept", "application/json");
                    string actionurl = App.Appconfig?.LiveAPIURL + "getdatafromwebapi/";

                    using (var response = await httpClient.PostAsync(new Uri(actionurl), content))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            string jsonResult = await response.Content.ReadAsStringAsync();

                            // As in CheckUnique, the body has to be a JSON string literal for this
                            // read to succeed.
                            return JsonConvert.DeserializeObject<string>(jsonResult);
                        }
                        else
                            return "error";
                    }
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }

        /// <summary>
        /// Hands token acquisition for the given scheme to commFunction.WelbevikAuthenticator and
        /// turns any exception into null. A null result can therefore come from a failure or from
        /// the helper itself.
        /// </summary>
        public async Task<string> GetTokenSilent(string scheme)
        {
            try
            {
                return await commFunction.WelbevikAuthenticator(scheme);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the Graph "me" resource with strToken as a bearer token, sending through the
        /// shared client.
        /// </summary>
        public async Task<dynamic> GetMSUserData(string strToken)
        {
            try
            {
                // Config.GraphURL is joined by plain concatenation, so it has to end with a slash
                // for "me" to form a valid path.
                var myhttprequest = new HttpRequestMessage(HttpMethod.Get, Config.GraphURL + "me");

                // Set on this request rather than on the client, so it is used in place of any
                // default Authorization header and does not carry over to later calls.
                myhttprequest.Headers.Authorization = new AuthenticationHeaderValue("bearer", strToken);

                using (var response = await client.SendAsync(myhttprequest))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonResult = await response.Content.ReadAsStringAsync();

                        // Returns a JObject for the usual object body. Any non-success status,
                        // such as a 401 for an expired token, gives null.
                        return JsonConvert.DeserializeObject<dynamic>(jsonResult);
                    }
                    else
                        return null;
                }

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Uploads a stream to the root of the user's OneDrive under strFileName with Graph's
        /// path-addressed content PUT, and returns the parsed reply or null.
        /// </summary>
        public async Task<dynamic> InsertFileToOneDrive(string strFileName, Stream content, string strAccToken)
        {
            try
            {
                // The stream is sent from its current position, so the caller must position it
                // where the upload should start.
                var uploadStream = new StreamContent(content);

                // This sets the default Authorization on the shared client, so the token stays
                // after the call. It is then sent with later requests on that client that carry no
                // header of their own, such as GetFieldVersion's posts.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", strAccToken);

                // For strFileName report.pdf, the path ends in
                // /me/drive/items/root:/report.pdf:/content, which addresses that name directly
                // under the drive root.
                var uri = new Uri(Config.GraphURL + $"/me/drive/items/root:/{strFileName}:/content");

                using (var responseMessage = await client.PutAsync(uri, uploadStream))
                {
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        var jsonResult = await responseMessage.Content.ReadAsStringAsync();

                        // A success status carries the parsed reply; a rejected upload returns
                        // null without the body.
                        return JsonConvert.DeserializeObject<dynamic>(jsonResult);
                    }
                    else
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists the children of the user's OneDrive root folder, passing the token on each request
        /// as GetMSUserData does.
        /// </summary>
        public async Task<dynamic> GetDriveFiles(string strAccToken)
        {
            try
            {
                var myhttprequest = new HttpRequestMessage(HttpMethod.Get, Config.GraphURL + "me/drive/items/root/children");

                myhttprequest.Headers.Authorization = new AuthenticationHeaderValue("bearer", strAccToken);

                using (var response = await client.SendAsync(myhttprequest))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonResult = await response.Content.ReadAsStringAsync();

                        // The parsed reply is returned whole, so callers reach the items through
                        // its members rather than getting a list.
                        return JsonConvert.DeserializeObject<dynamic>(jsonResult);
                    }
                    else
                        return null;
                }

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists directory users from Graph's users resource with the supplied token. Only one GET
        /// is sent, so following any next-page link in the reply is left to the caller.
        /// </summary>
        public async Task<dynamic> GetAllOffice365Users(string strAccToken)
        {
            try
            {
                var myhttprequest = new HttpRequestMessage(HttpMethod.Get, Config.GraphURL + "users");

                myhttprequest.Headers.Authorization = new AuthenticationHeaderValue("bearer", strAccToken);

                using (var response = await client.SendAsync(myhttprequest))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonResult = await response.Content.ReadAsStringAsync();

                        // Returns the parsed reply as dynamic, or null for any non-success status
                        // or exception.
                        return JsonConvert.DeserializeObject<dynamic>(jsonResult);
                    }
                    else
                        return null;
                }

            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
