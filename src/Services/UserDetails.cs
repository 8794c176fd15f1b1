/*
 * Wraps user and role management calls to the live API in one class. Each POST method builds a
 * JSON body holding the client id, the lower-cased username and a key made by passing that
 * username and Config.API to the shared cryptographer, then posts it to an endpoint name appended
 * to App.Appconfig.LiveAPIURL. Seven of them hand the body to GetData and return its parsed JSON,
 * the two role-list methods post for themselves to bind typed lists, and one method sends a
 * bearer-token GET instead. Every method catches all exceptions and returns null, so callers must
 * test for null.
 */
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace ZalriTix.Services
{
    /// <summary>
    /// User Management API services
    /// Methods are Get all users list, Get all roles, save, update user details, activate user, reset user password
    /// </summary>
    public class UserDetails : IUserDetails
    {
        /// <summary>
        /// Derives the key field of every POST body from the lower-cased username, and one instance
        /// serves all calls on this object.
        /// </summary>
        readonly Cryptography cryptographer;
        readonly CommonFunctions commFns;

        public UserDetails()
        {
            cryptographer = new Cryptography();
            commFns = new CommonFunctions();
        }


        /// <summary>
        /// Shared POST path for the methods that return raw parsed JSON; it adds a JSON accept
        /// header and posts strParam unchanged.
        /// </summary>
        public async Task<object> GetData(string strAddress, StringContent strParam)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    // If App.Appconfig is null, callers pass only the endpoint name, such as
                    // "saverole/", which is not an absolute URI, so this line throws and the catch
                    // returns null.
                    var uri = new Uri(strAddress);
                    // A fresh HttpClient is made and disposed for each call, and the response is
                    // disposed once its body has been read.
                    using (HttpResponseMessage response = await client.PostAsync(uri, strParam))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var content = await response.Content.ReadAsStringAsync();
                            // Json.NET returns a JObject, a JArray or a primitive here, not a
                            // model type, and an empty body gives null.
                            return JsonConvert.DeserializeObject<object>(content, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        }
                        else
                        {
                            // A non-success status yields null without reading the body, the same
                            // value an exception gives, so callers cannot tell the two apart.
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// GetAllUsersList
        /// The service retrieves all the users available in the client account
        /// </summary>
        public async Task<object> GetAllUsersList(string strUsername, string strClientID)
        {
            try
            {
                // Endpoint names are appended with no separator, so LiveAPIURL has to end with a
                // slash for the path to come out right.
                string strSaveAddress = App.Appconfig?.LiveAPIURL + "getalllogindetails/";
                // A null strUsername makes ToLower throw here, and the catch returns null before
                // any request is sent.
                JObject formContent = new JObject
                {
                    { "client", strClientID },
                    { "username", strUsername.ToLower() }
                };
                // The key comes from the same lower-cased username as the username field, so input
                // such as "Admin" is sent and encrypted as "admin" in both places.
                formContent.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                // JObject.ToString writes indented JSON, which is posted as UTF-8 with an
                // application/json content type.
                var strParam = new StringContent(formContent.ToString(), Encoding.UTF8, "application/json");
                return await GetData(strSaveAddress, strParam);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// GetAllRolesList
        /// The service retrieves all the list of roles available in the client account
        /// </summary>
        public async Task<List<UserRolesListModel>> GetAllRolesList(string strUsername, string strClientID)
        {
            // Like GetAllUsersList, this posts the lower-cased username, the same form the key is
            // built from.
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string address = App.Appconfig?.LiveAPIURL + "getuserroles/";
                    JObject formContent = new JObject
                    {
                        { "client", strClientID },
                        { "username", strUsername.ToLower() }
                    };
                    formContent.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    var strParam = new StringContent(formContent.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(address), strParam);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        // This call needs the body to be a JSON string whose text is itself the
                        // role array, and the first parse unwraps it to a plain string.
                        dynamic json = JsonConvert.DeserializeObject<object>(content);
                        // Because json is dynamic, the DeserializeObject overload is chosen at run
                        // time and only a string argument fits, so if the first parse gave a
                        // JArray or JObject the binder throws and the catch returns null. A quoted
                        // body of "[]" yields an empty list.
                        var responseJson = JsonConvert.DeserializeObject<List<UserRolesListModel>>(json, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        return responseJson;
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
        /// SaveUserDetails
        /// The service adds a user to the client account for a specified user role
        /// </summary>
        public async Task<object> SaveUserDetails(string strUsername, string strClientID, string strUserFullName, string strUserEmail, string strLoginID, string strPwd, string strSendWelcomeMail, string strStatus, string strRoles, string strUserType)
        {
            try
            {
                string strSaveAddress = App.Appconfig?.LiveAPIURL + "saveuserdata/";
                // Only the username is lower-cased; the login, password, role ids, status and
                // welcome-mail flag are all forwarded as the strings given, so they must already
                // be in the form the endpoint reads.
                JObject formContent = new JObject
                {
                    { "client", strClientID },
                    { "username", strUsername.ToLower() },
                    { "userlogin", strLoginID },
                    { "password", strPwd },
                    { "roleid", strRoles },
                    { "email", strUserEmail },
                    { "userfullname", strUserFullName },
                    { "active", strStatus },
                    { "mailtouser", strSendWelcomeMail },
                    { "usertype", strUserType }
                };
                formContent.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                var strParam = new StringContent(formContent.ToString(), Encoding.UTF8, "application/json");
                return await GetData(strSaveAddress, strParam);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// UpdateUserDetails
        /// The service updates the user details for the corresponding user account and specified role of the client account
        /// </summary>
        public async Task<object> UpdateUserDetails(string strUsername, string strClientID, string strUserFullName, string strUserEmail, string strLoginID, string strRoles)
        {
            try
            {
                string strSaveAddress = App.Appconfig?.LiveAPIURL + "updateuserdata/";
                // Carries the same identity fields as SaveUserDetails but no password, status or
                // welcome-mail flag; those travel through ResetUserPwd and ActivateUser.
                JObject formContent = new JObject
                {
                    { "client", strClientID },
                    { "username", strUsername.ToLower() },
                    { "userlogin", strLoginID },
                    { "roleid", strRoles },
                    { "email", strUserEmail },
                    { "userfullname", strUserFullName }
                };
                formContent.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                var strParam = new StringContent(formContent.ToString(), Encoding.UTF8, "application/json");
                return await GetData(strSaveAddress, strParam);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// ActivateUser
        /// The service activates or deactivates the specified user in the client account
        /// </summary>
        public async Task<object> ActivateUser(string strUsername, string strClientID, string strLoginID, string strIsActive, string strRoles)
        {
            try
            {
                string strSaveAddress = App.Appconfig?.LiveAPIURL + "activateuser/";
                // The login and role id name the account, and strIsActive is forwarded untouched
                // as the target state.
                JObject formContent = new JObject
                {
                    { "client", strClientID },
                    { "username", strUsername.ToLower() },
                    { "userlogin", strLoginID },
                    { "roleid", strRoles },
                    { "isactive", strIsActive }
                };
                formContent.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                var strParam = new StringContent(formContent.ToString(), Encoding.UTF8, "application/json");
                return await GetData(strSaveAddress, strParam);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// ResetUserPwd
        /// The service sets a new password for the specified user or resends the previous password for the given user
        /// </summary>
        public async Task<object> ResetUserPwd(string strUsername, string strClientID, string strLoginID, string strPwd, string strNotifyUser)
        {
            try
            {
                string strSaveAddress = App.Appconfig?.LiveAPIURL + "resetuserpassword/";
                // strPwd and strNotifyUser are forwarded unchanged, and a null password is still
                // sent, as a JSON null value.
                JObject formContent = new JObject
                {
                    { "client", strClientID },
                    { "username", strUsername.ToLower() },
                    { "userlogin", strLoginID },
                    { "password", strPwd },
                    { "notifyuser", strNotifyUser }
                };
                formContent.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                var strParam = new StringContent(formContent.ToString(), Encoding.UTF8, "application/json");
                return await GetData(strSaveAddress, strParam);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the other methods, this sends a GET to Config.GUserUrl with AuthToken as a bearer
        /// credential and no key or client fields. The status code is not checked, so any JSON
        /// body, error replies included, is parsed the same way.
        /// </summary>
        public async Task<object> ListAllGoogleUsers(string AuthToken)
        {
            try
            {
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AuthToken);
                var url = Config.GUserUrl;
                var response = await client.GetAsync(url);
                var json = string.Empty;

                json = await response.Content.ReadAsStringAsync();
                dynamic parsedJson = JsonConvert.DeserializeObject<object>(json);
                // The Task.FromResult is awaited at once, so the method yields the Email value
                // directly: a JToken from a JObject body, or null when that member is absent. A
                // body that parsed to an array or a plain value throws here, and the catch turns
                // that into null.
                return await Task.FromResult(parsedJson.Email);
            }

            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Mirrors GetAllRolesList against getallroleslist/ but binds RolesListModel, so it has the
        /// same need for a string-encoded JSON body and the same null results.
        /// </summary>
        public async Task<List<RolesListModel>> GetRolesList(string strUsername, string strClientID)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string address = App.Appconfig?.LiveAPIURL + "getallroleslist/";
                    JObject formContent = new JObject
                    {
                        { "client", strClientID },
                        { "username", strUsername.ToLower() }
                    };
                    formContent.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    var strParam = new StringContent(formContent.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(address), strParam);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        dynamic json = JsonConvert.DeserializeObject<object>(content);
                        var responseJson = JsonConvert.DeserializeObject<List<RolesListModel>>(json, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        return responseJson;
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

        public async Task<object> AddRole(string strUsername, string strClientID, string strRole)
        {
            try
            {
                string strSaveAddress = App.Appconfig?.LiveAPIURL + "saverole/";
                // Only the new role's name is sent with the identity fields, and GetData's parsed
                // reply or null is returned.
                JObject formContent = new JObject
                {
                    { "client", strClientID },
                    { "username", strUsername.ToLower() },
                    { "role", strRole }
                };
                formContent.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                var strParam = new StringContent(formContent.ToString(), Encoding.UTF8, "application/json");
                return await GetData(strSaveAddress, strParam);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public async Task<object> DeleteRole(string strUsername, string strClientID, string strRoleID, string strRoleName)
        {
            try
            {
                string strSaveAddress = App.Appconfig?.LiveAPIURL + "deleterole/";
                // The role is identified by both roleid and rolename, each forwarded as given.
                JObject formContent = new JObject
                {
                    { "client", strClientID },
                    { "username", strUsername.ToLower() },
                    { "roleid", strRoleID },
                    { "rolename", strRoleName }
                };
                formContent.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                var strParam = new StringContent(formContent.ToString(), Encoding.UTF8, "application/json");
                return await GetData(strSaveAddress, strParam);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
