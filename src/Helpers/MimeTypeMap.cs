/*
 * Maps a file extension to a MIME type through a fixed table, falling back to a generic binary
 * type.
 */
using System.Collections.Generic;

namespace ZalriTix.Helpers
{
    /// <summary>MIME type of a dotted lower-case file extension, e.g. ".pdf".</summary>
    public static class MimeTypeMap
    {
        /// <summary>
        /// Keys are dotted and lower-case, the form GetMimeType looks up after lower-casing its
        /// argument.
        /// </summary>
        private static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            { ".pdf", "application/pdf" },
            { ".doc", "application/msword" },
            { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".xls", "application/vnd.ms-excel" },
            { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ".ppt", "application/vnd.ms-powerpoint" },
            { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { ".txt", "text/plain" },
            { ".csv", "text/csv" },
            { ".htm", "text/html" },
            { ".html", "text/html" },
            { ".xml", "application/xml" },
            { ".json", "application/json" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".bmp", "image/bmp" },
            { ".zip", "application/zip" },
            { ".mp3", "audio/mpeg" },
            { ".mp4", "video/mp4" },
            { ".mov", "video/quicktime" },
        };

        /// <summary>
        /// The extension is lower-cased first, so ".PDF" gives "application/pdf". It must keep its
        /// leading dot, since "pdf" matches no key. Null, or any extension not in the table, gives
        /// "application/octet-stream".
        /// </summary>
        public static string GetMimeType(string ext) =>
            ext != null && types.TryGetValue(ext.ToLowerInvariant(), out var type) ? type : "application/octet-stream";
    }
}
