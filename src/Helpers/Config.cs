using System;
using System.IO;

namespace ZalriTix.Helpers
{
    /// <summary>
    /// Service addresses and keys that the app names. Addresses come from environment variables
    /// when set and default to the local stand-ins on 127.0.0.1; key values are placeholders in
    /// the form the code reads (ACCESS_KEY and ACCESS_SECRET_KEY are read through
    /// SSTCryptographer.Decrypt, so they are hex of UTF-16).
    /// </summary>
    public static class Config
    {
        private static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? fallback : value.TrimEnd('/') + "/";
        }

        // Backend stand-in (both regions, Graph / Google routes, tracking) and the S3 service.
        public static string ServerURL => Setting("ZALRITIX_SERVER", "http://127.0.0.1:5080/");
        public static string S3ServiceURL => Setting("ZALRITIX_S3", "http://127.0.0.1:4568/");

        public static string LiveAPIURL => ServerURL + "us/";
        public static string AP_LiveAPIURL => ServerURL + "ap/";
        public static string BUCKET_NAME => "zalritix-us";
        public static string AP_BUCKET_NAME => "zalritix-ap";
        public static string S3Path => S3ServiceURL + BUCKET_NAME;
        public static string AP_S3Path => S3ServiceURL + AP_BUCKET_NAME;
        public static string ACCESS_KEY => "530033005200560045005200";
        public static string ACCESS_SECRET_KEY => "530033005200560045005200";

        public static string API => "api-key-placeholder";
        public static string TrackAPI => ServerURL + "track";
        public static bool TrackerEnabled = Environment.GetEnvironmentVariable("ZALRITIX_TRACKER") != "off";

        public static string GraphURL => ServerURL + "graph/v1.0/";
        public static string GoogleApisURL => ServerURL + "googleapis/";
        public static string GDriveUrl => GoogleApisURL + "drive/v2/files";
        public static string UserInfoUrl => GoogleApisURL + "oauth2/v2/userinfo";
        public static string GUserUrl => GoogleApisURL + "admin/directory/v1/users";
        public static string WelbevikAuthenticationUrl => ServerURL + "mobileauth/";

        public static string PathApp => Environment.GetEnvironmentVariable("ZALRITIX_DATA") is string dir && dir.Length > 0
            ? dir : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalriTix");

        public const string EmailRegex = @"^[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,}$";

        // Set by the platform's deep-link handler; read and cleared by ZalriTixMaster.
        public static string QRLink = "";
    }
}
