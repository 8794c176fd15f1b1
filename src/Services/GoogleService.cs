/*
 * Calls HTTP endpoints, either configured in Config or supplied by the caller, and returns the
 * replies as models or as raw JSON text. The two user-detail methods build their URLs from Config
 * values with an access token in the query string and deserialize into User or GUserDetails. The
 * two string methods take a full URI from the caller and hand back the body unchanged, with a
 * separate marker for authorization failures. No state is shared between calls, and each request
 * uses its own HttpClient.
 */
using System;
using System.Threading.Tasks;
using ZalriTix.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZalriTix.Helpers;

namespace ZalriTix.Services
{
    public class GoogleService
    {
        public GoogleService()
        {
        }

        /// <summary>
        /// Fetches the profile at Config.UserInfoUrl for the token's owner; returns null on a
        /// non-success status or any exception.
        /// </summary>
        public async Task<User> GetGoogleUserDetails(string strToken)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    // alt=json asks for a JSON reply; the token is appended without URL encoding,
                    // so it must already be valid in a query string.
                    var url = Config.UserInfoUrl + "?alt=json&access_token=" + strToken;
                    var res = await client.GetAsync(new Uri(url));

                    if (res.IsSuccessStatusCode)
                    {
                        var json = JsonConvert.DeserializeObject<User>(await res.Content.ReadAsStringAsync(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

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

        public async Task<GUserDetails> GetGoogleUserDetailsByEmail(string strToken, string strEmail)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    // The email is placed as a path segment between Config.GUserUrl and the query
                    // string.
                    var url = Config.GUserUrl + "/" + strEmail + "?alt=json&access_token=" + strToken;
                    var res = await client.GetAsync(new Uri(url));

                    if (res.IsSuccessStatusCode)
                    {
                        var json = JsonConvert.DeserializeObject<GUserDetails>(await res.Content.ReadAsStringAsync(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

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
        /// Returns the raw JSON body for a caller-built URI; the string "unauthorized" marks an
        /// authorization failure so it can be told apart from null, which covers every other
        /// failure.
        /// </summary>
        public async Task<string> GetGDriveFiles(string strURI)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    var res = await client.GetAsync(new Uri(strURI));

                    if (res.IsSuccessStatusCode)
                    {
                        return await res.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        // The reason phrase is compared in lowercase, so "Unauthorized" from a 401
                        // reply matches; a null phrase throws here and the catch returns null.
                        if (res.ReasonPhrase.ToLower() == "unauthorized")
                            return "unauthorized";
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
        /// Same contract as GetGDriveFiles: the raw body, "unauthorized", or null.
        /// </summary>
        public async Task<string> GetGUsers(string strURI)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    var res = await client.GetAsync(new Uri(strURI));

                    if (res.IsSuccessStatusCode)
                    {
                        return await res.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        if (res.ReasonPhrase.ToLower() == "unauthorized")
                            return "unauthorized";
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
    }
}
