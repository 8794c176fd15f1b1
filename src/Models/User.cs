/*
 * Maps a user profile JSON object onto properties through explicit snake_case JsonProperty keys.
 * VerifiedEmail is the only non-string member and is read as a JSON boolean.
 */
using Newtonsoft.Json;

namespace ZalriTix.Models
{
    [JsonObject]
    public class User
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("verified_email")]
        public bool VerifiedEmail { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("given_name")]
        public string GivenName { get; set; }
        [JsonProperty("family_name")]
        public string FamilyName { get; set; }
        [JsonProperty("picture")]
        public string Picture { get; set; }
        [JsonProperty("locale")]
        public string Locale { get; set; }
        /// <summary>
        /// The "hd" key is bound to ClientName, so code that reads ClientName gets whatever that
        /// key carries.
        /// </summary>
        [JsonProperty("hd")]
        public string ClientName { get; set; }
    }
}
