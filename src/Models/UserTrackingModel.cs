/*
 * Holds one tracked user event: session, key and client identifiers, user name, event and
 * description, city and country, browser, photo, device OS details and app version. All are plain
 * strings, so a sender fills only what it knows and the rest stay null.
 */
using System;

namespace ZalriTix.Models
{
    public class UserTrackingModel
    {
        public string SessionID { get; set; }
        public string Key { get; set; }
        public string Clientid { get; set; }
        public string UserName { get; set; }
        public string Event { get; set; }
        public string Desc { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Browser { get; set; }
        public string Version { get; set; }
        public string UserPhoto { get; set; }
        public string DeviceOS { get; set; }
        public string DeviceOSVersion { get; set; }
        public string AppVersion { get;  set; }
    }
}
