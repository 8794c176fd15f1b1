/*
 * Shape for reading a user record with Newtonsoft.Json. Each property is bound by JsonProperty to
 * a camelCase key, so the C# names differ from the wire names only in case.
 */
using Newtonsoft.Json;

namespace ZalriTix.Models
{
    public class MSUsers
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
        [JsonProperty("givenName")]
        public string GivenName { get; set; }
        [JsonProperty("jobTitle")]
        public string JobTitle { get; set; }
        [JsonProperty("mail")]
        public string Mail { get; set; }
        [JsonProperty("mobilePhone")]
        public string MobilePhone { get; set; }
        [JsonProperty("officeLocation")]
        public string OfficeLocation { get; set; }
        [JsonProperty("preferredLanguage")]
        public string PreferredLanguage { get; set; }
        [JsonProperty("surname")]
        public string Surname { get; set; }
        [JsonProperty("userPrincipalName")]
        public string UserPrincipalName { get; set; }
        /// <summary>
        /// Id is kept as a string, so the key passes through exactly as sent, with no numeric or
        /// GUID parsing.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
