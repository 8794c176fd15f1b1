/*
 * Uses a Google Drive access token, read from local secure storage and stripped of double quotes,
 * to build a URL that lists non-folder files. It also uploads raw file bytes as a Drive media
 * upload, either asynchronously through HttpClient or synchronously through WebRequest. Every
 * network method catches all exceptions and returns a marker value instead: an empty string or
 * "error". ReadToEnd is a standalone helper that copies any stream into an exactly sized byte
 * array.
 */
using ZalriTix.Helpers;
using ZalriTix.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoogleSample : ContentPage
    {
        private readonly GoogleService gserv;
        private readonly CommonFunctions commFunction;

        public GoogleSample()
        {
            InitializeComponent();
            gserv = new GoogleService();
            commFunction = new CommonFunctions();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
        }

        public string GenerateDriveURI()
        {
            try
            {
                // Result blocks until the stored value is available, and any quotes around the
                // token are removed on the next line.
                string access_token = commFunction.GetLocalSecureDataAsync("Google").Result.ToString();

                // The q filter excludes the Drive folder MIME type, so the listing returns files
                // only.
                return Config.GDriveUrl + "?alt=json&q=mimeType != 'application/vnd.google-apps.folder'&access_token=" + access_token.Replace("\"", "");
            }
            catch (Exception ex)
            {
                // Any failure, including a missing stored token, yields an empty string, which
                // callers must check for.
                return "";
            }
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            commFunction.DoIHaveInternet();
        }
        //upload to drive
        public async Task<string> Upload(string accessToken, byte[] file_data, string filename)
        {
            try
            {
                // With uploadType=media the request body is the file content alone, so no name or
                // description reaches Drive through this request.
                string url = Config.GoogleApisURL + "upload/drive/v3/files?uploadType=media&access_token=" + accessToken;
                url = url.Replace("\"", "");
                // The MIME type comes from the file extension and is also sent as the body's
                // Content-Type.
                var mime_type = GetMimeType(filename);

                using (HttpClient httpClient = new HttpClient())
                {
                    var content = new MultipartFormDataContent();
                    content.Add(new StringContent(filename), "name");
                    content.Add(new StringContent("Welbevik"), "description");
                    content.Add(new StringContent(mime_type), "mimeType");
                    content.Add(new ByteArrayContent(file_data, 0, file_data.Length), "profile_pic", "hello1.jpg");
                    
                    
                    // Only the raw file bytes are posted. The multipart content built above is never
                    // sent.
                    var requestContent = new ByteArrayContent(file_data, 0, file_data.Length);
                    // TryAddWithoutValidation sets the header without parsing the MIME string
                    // first.
                    requestContent.Headers.TryAddWithoutValidation("Content-Type", mime_type);

                    var httpResponseMessage = await httpClient.PostAsync(url, requestContent);
                    // A non-success status throws here, and the catch turns that into "error".
                    httpResponseMessage.EnsureSuccessStatusCode();
                    httpClient.Dispose();
                    // PostAsync buffers the response body by default, so it can still be read
                    // after the client is disposed.
                    var json = httpResponseMessage.Content.ReadAsStringAsync().Result;

                    return "success";
                }

            }
            catch (Exception ex)
            {
                // Callers tell the outcome apart only by the returned "success" or "error" string.
                return "error";
            }
        }

        public string UploadFile(string accessToken, byte[] file_data, string mime_type,  string filename)
        {
            try
            {
                var boundary = "AaB03x";
                List<string> lines = new List<string>();

                lines.Add("{");
                lines.Add("\"name\": \"" + filename + "\",");
                lines.Add("\"description\": \"Uploaded with Welbevik,");
                lines.Add("}");

                string myNewLine = String.Join(" ", lines.ToArray());

                string json = "{'name':'" + filename + "','description':'Uploaded with Welbevik','mimeType':'" + mime_type + "'}";
                // Newtonsoft accepts the single-quoted JSON, but a filename containing a single
                // quote makes Parse throw, and the method then returns an empty string.
                var myJsonObj = JObject.Parse(json);


                // These JSON bytes are not written to the request stream; a media upload carries
                // only the file bytes.
                byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(json);

                var dict = new Dictionary<string, object>();
                dict["title"] = filename;
                dict["mimeType"] = mime_type;
                dict["description"] = "Uploaded with Welbevik";
                var content = file_data;

                



                var req = WebRequest.Create((Config.GoogleApisURL + "upload/drive/v3/files?uploadType=media&access_token=" + accessToken).Replace("\"", ""));
                req.Method = "POST";
                // For a media upload, the request's content type is the file's own MIME type.
                req.ContentType = mime_type;
                string header = string.Format("Content-Disposition: form-data; filename={0};", filename);

                var data = Encoding.UTF8.GetBytes(dict.ToString());

                
                // The length must equal the exact number of bytes written below: file_data only.
                // For example, 1000 gives 1000.
                req.ContentLength = content.Length;

                // ContentLength must be set before the request stream is opened.
                var dataStream = req.GetRequestStream();
                dataStream.Write(content, 0, content.Length);
                dataStream.Close();

                // GetResponse throws a WebException for error statuses, and the catch below turns
                // that into an empty string.
                var response = req.GetResponse();
                dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);

                var responseObject = JObject.Parse(JObject.Parse(reader.ReadToEnd()).ToString());

                reader.Close();
                dataStream.Close();
                response.Close();

                // If the response has no alternateLink field, the indexer gives null, ToString
                // throws, and the method returns an empty string.
                return responseObject["alternateLink"].ToString();
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }



        private string GetMimeType(string fileName)
        {
            // GetExtension keeps the dot, so "Photo.JPG" becomes ".jpg" before the lookup.
            string extension = System.IO.Path.GetExtension(fileName).ToLower();
            return ZalriTix.Helpers.MimeTypeMap.GetMimeType(extension);
        }

        /// <summary>
        /// Reads data from a stream until the end is reached. The
        /// data is returned as a byte array. An IOException is
        /// thrown if any of the underlying IO calls fail.
        /// </summary>
        /// <param name="stream">The stream to read data from</param>
        public static byte[] ReadToEnd(System.IO.Stream stream)
        {
            long originalPosition = 0;

            // A seekable stream is rewound so its whole content is read, and its original position
            // is restored in the finally block. A non-seekable stream is read from where it
            // currently is.
            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                // Each Read fills only the unused tail of the buffer.
                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // A full buffer is probed with one extra byte. For a 5000-byte stream, the
                    // first 4096 bytes fill the buffer, and the probe returns byte 4097. The
                    // buffer then doubles to 8192 with the probe byte stored, total becomes 4097,
                    // and later reads bring it to 5000.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        // If the probe returns -1, the next Read asks for zero bytes, returns 0,
                        // and the loop ends. For example, a stream of exactly 4096 bytes returns
                        // the buffer without copying.
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // The result is trimmed to the bytes actually read, and an empty stream gives a
                // zero-length array.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }

    }

}
