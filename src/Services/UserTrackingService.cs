/*
 * Posts one UserTrackingModel, serialized with Json.NET, to Config.TrackAPI and returns the parsed
 * reply. The result has three shapes: the parsed JSON on a 2xx status, the string "error" on any
 * other status, and null when an exception such as a serialization or network failure occurs.
 */
using ZalriTix.Helpers;
using ZalriTix.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ZalriTix.Services
{
    public class UserTrackingService
    {
        public UserTrackingService() { }


        /// <summary>
        /// Tracks the user data and stores them in the server for the audit.
        /// </summary>
        /// <param name="userTrack">userTrack.</param>
        public async Task<object> TrackUserDetails(UserTrackingModel userTrack)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    // The whole model is serialized with default settings, so its property names
                    // become the JSON keys.
                    var request = new StringContent(JsonConvert.SerializeObject(userTrack), Encoding.UTF8, "application/json");
                    var uri = new Uri(Config.TrackAPI);
                    HttpResponseMessage response = await client.PostAsync(uri, request);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        var responseJson = JsonConvert.DeserializeObject<object>(content, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        return responseJson;
                    }
                    else
                    {
                        // Returned instead of null so callers can tell a rejected request from one
                        // that never completed.
                        return "error";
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
