using System.Buffers.Binary;
using System.IO.Compression;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace ZalriTix.Tests;

/// <summary>A record's files (with the Drive/OneDrive lists) and the form's file, image and signature fields.</summary>
public class FileTests : Job
{
    // The icon glyphs the user taps: trash, download, versions (Files tab); a version's download; a file field's upload; the signature's edit.
    const string Trash = "\uf1f8", Down = "\uf56d", History = "\uf1da", VerDown = "\uf019", Upload = "\uf574", Sign = "\uf5b7";
    readonly string dir;

    public FileTests(Backend backend) : base(backend) => dir = Directory.CreateDirectory(Path.Combine(Data, "picked")).FullName;

    /// <summary>
    /// Random content, so equal bytes show that the same file came back.
    /// </summary>
    static byte[] Bytes(int n) { var b = new byte[n]; Random.Shared.NextBytes(b); return b; }

    /// <summary>A file on the phone to pick: random bytes, or zeros from 1 MB up.</summary>
    string NewFile(string name, long size)
    {
        var path = Path.Combine(dir, name);
        using var f = File.Create(path);
        // 1 << 20 is 1,048,576; a 20 MB file such as 20 << 20 = 20,971,520 bytes is only
        // lengthened, with no buffer of that size.
        if (size < 1 << 20) f.Write(Bytes((int)size)); else f.SetLength(size);
        return path;
    }

    /// <summary>
    /// Opens a new Leave Request as admin on the named tab and returns that tab's screen.
    /// </summary>
    string NewLeaveRequest(string tab) { LogIn("admin", "Admin@123"); return Do("tap Workflows List", "tap Leave Request", "tap Add New", "tap " + tab); }

    /// <summary>
    /// Path-style GET of the object in bucket zalritix-us.
    /// </summary>
    byte[] S3(string key) => Backend.Http.GetByteArrayAsync(Backend.S3Url + "zalritix-us/" + key).Result;
    /// <summary>
    /// Lists the bucket with a prefix query and takes every Key element of the XML listing; the
    /// lazy match keeps neighbouring keys apart.
    /// </summary>
    string[] Keys(string prefix) => Regex.Matches(Backend.Http.GetStringAsync(Backend.S3Url + "zalritix-us?prefix=" + prefix).Result, "<Key>(.*?)</Key>")
        .Select(m => m.Groups[1].Value).ToArray();
    /// <summary>
    /// The backend answers with a JSON string that itself holds the versions, so the result is that
    /// inner text, [] when the file has none.
    /// </summary>
    string Versions(int rec, string group, string name) => Backend.Http.PostAsJsonAsync(Backend.Url + "us/getfileversionsjson/",
        new { recid = rec.ToString(), groupid = group, filename = name, username = "admin", client = "demo" }).Result.Content.ReadFromJsonAsync<string>().Result;

    [Fact]
    public void AttachListDownloadVersionsAndDeleteFilesOfARequest()
    {
        // Put into S3 under the seed's saved name before login, so version 1 of itinerary.pdf can
        // be downloaded.
        var v1 = Bytes(700);   // the seed's version 1 of itinerary.pdf, as stored in S3
        Backend.Http.PutAsync(Backend.S3Url + "zalritix-us/uploadedfiles/demo/itinerary_20261128101500000.pdf", new ByteArrayContent(v1)).Result.EnsureSuccessStatusCode();
        LogIn("mary@demo.example", "Mary@123");
        // The bare answer closes the dialog that comes up on opening the record.
        Do("tap 1001", "answer");
        var screen = Do("tap Files");
        Assert.Contains("\"itinerary.pdf\"", screen);
        Assert.Contains("\"john\"", screen);

        var notes = NewFile("notes.pdf", 3000);
        Assert.Contains("\"File notes.pdf uploaded successfully\"", Do("tap Add Files", "tap Pick file", "answer " + notes));
        screen = Do("tap Go Back");
        Assert.Contains("\"notes.pdf\"", screen);
        Assert.Contains("\"mary@demo.example\"", screen);
        // Exactly one object carries the name with its saved suffix, and it holds the picked
        // bytes.
        var key = Assert.Single(Keys("uploadedfiles/demo/notes_"));
        Assert.Equal(File.ReadAllBytes(notes), S3(key));

        // #2 picks the second glyph of that kind, on the notes.pdf card after itinerary.pdf;
        // downloads land in the data folder.
        Assert.Contains("\"The file notes.pdf has been downloaded to Device's download folder.\"", Do("tap " + Down + " #2"));
        Assert.Equal(File.ReadAllBytes(notes), File.ReadAllBytes(Path.Combine(Data, "notes.pdf")));
        // Version 2 of itinerary.pdf has no bytes in S3.
        Assert.Contains("\"Error Code - 33. Unable to download a file.\"", Do("answer", "answer", "tap " + Down + " #1"));

        // The two answers close the dialogs of the failed download; the versions page lists 2
        // above 1, and [^=]* keeps the match inside that page.
        screen = Do("answer", "answer", "tap " + History + " #1");
        Assert.Contains("== (FileVersions) ==", screen);
        Assert.Matches("lblFileName \"itinerary.pdf\"\\s+label \"2\"[^=]*label \"1\"", screen);
        // The second row is version 1, whose bytes were put in S3 at the start.
        Do("tap " + VerDown + " #2", "answer", "answer");
        Assert.Equal(v1, File.ReadAllBytes(Path.Combine(Data, "itinerary.pdf")));

        Assert.Contains("alert \"Attention\" \"You are attempting to delete a file. Do you really want to delete this file?\" [Yes, Delete] [No]", Do("tap Go Back", "tap " + Trash + " #2"));
        Assert.Contains("\"Successfully deleted.\"", Do("answer Yes, Delete"));
        Assert.DoesNotContain("notes.pdf", Do("answer Got It"));
        // The backend keeps no version of the deleted file but still has itinerary.pdf; 12 is the
        // group passed for record 1001.
        Assert.Equal("[]", Versions(1001, "12", "notes.pdf"));
        Assert.Contains("itinerary.pdf", Versions(1001, "12", "itinerary.pdf"));
    }

    [Fact]
    public void DriveAndOneDriveFilesAreAttachedAsLinks()
    {
        // Paid by hand and started without LogIn, as the sign-in here goes through Google.
        Backend.MarkPaid("demo");
        Start();
        var screen = Do("tap Sign In with Google", "answer mary@demo.example", "tap 1001", "answer", "tap Files", "tap Add Files");
        // A Google user gets the Drive picker in place of the local one.
        Assert.Contains("\"Pick file from Google Drive\"", screen);
        Assert.DoesNotContain("\"Pick file\"", screen);
        screen = Do("tap Pick file from Google Drive");
        Assert.Contains("- label \"Budget 2027.xlsx\"", screen);
        Assert.Contains("- label \"Policy.pdf\"", screen);
        Assert.DoesNotContain("Team Photos", screen);   // a folder
        Assert.Contains("\"File Policy.pdf uploaded successfully\"", Do("tap Policy.pdf"));
        Assert.Contains("\"Policy.pdf\"", Do("tap Go Back"));
        Assert.Matches("alert \"Launcher\" \"http://[^\"]*/drive-files/g-m3/Policy.pdf\"", Do("tap " + Down + " #2"));

        // The Office 365 sign-in takes one more answer, USA, than the Google one.
        screen = Do("answer", "back", "tap Logout", "tap Sign In with Office 365", "answer mary@demo.example", "answer USA", "tap 1001", "answer", "tap Files", "tap Add Files");
        Assert.Contains("\"Pick file from OneDrive\"", screen);
        screen = Do("tap Pick file from OneDrive");
        Assert.Matches("- label \"Quarterly Report.docx\"\\s+label \"24.58 KB\"", screen);
        Assert.DoesNotContain("Archive", screen);
        Assert.Contains("\"File Quarterly Report.docx uploaded successfully\"", Do("tap Quarterly Report.docx"));
        // A picked file of a Microsoft user goes to their OneDrive and is attached as its link.
        Assert.Contains("\"File minutes.pdf uploaded successfully\"", Do("tap Pick file", "answer " + NewFile("minutes.pdf", 100)));
        // #4 is the fourth card: itinerary.pdf, Policy.pdf, Quarterly Report.docx, then
        // minutes.pdf.
        Assert.Matches("alert \"Launcher\" \"http://[^\"]*/drive-files/o-\\d+/minutes.pdf\"", Do("tap Go Back", "tap " + Down + " #4"));
        Assert.Empty(Keys("uploadedfiles/demo/minutes"));
    }

    [Fact]
    public void FileImageAndSignatureFieldsOfAForm()
    {
        var screen = NewLeaveRequest("Documents");
        Assert.Contains("\"No File\"", screen);
        var doc = NewFile("ticket.pdf", 2000);
        Assert.Contains("\"File ticket.pdf uploaded successfully\"", Do("tap " + Upload, "tap Pick file", "answer " + doc));
        Assert.Contains("\"ticket.pdf\"", Do("tap Go Back"));
        // Only one download glyph is on the screen, so no # is needed.
        Assert.Contains("\"The file ticket.pdf has been downloaded to Device's download folder.\"", Do("tap " + Down));
        Assert.Equal(File.ReadAllBytes(doc), File.ReadAllBytes(Path.Combine(Data, "ticket.pdf")));
        Assert.Contains("\"You are attempting to delete a file. Do you really want to delete this file?\"", Do("answer", "answer", "tap " + Trash + " #1"));
        Assert.Contains("\"No File\"", Do("answer Yes, Delete"));

        var photo = NewFile("photo.png", 4000);
        Assert.Contains("\"File photo.png uploaded successfully\"", Do("tap ic_upload.png", "tap Pick file", "answer " + photo));
        Do("tap Go Back", "tap ic_download.png", "answer", "answer");
        Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Path.Combine(Data, "photo.png")));
        Assert.Single(Keys("uploadedfiles/demo/resized/photo_"));
        Assert.Contains("\"You are attempting to delete an image. Do you really want to delete this image file?\"", Do("tap ic_delete_red.png"));
        Assert.DoesNotContain("ic_delete_red.png", Do("answer Yes, Delete"));

        Assert.Contains("signaturepad SignPad strokes=0", Do("tap " + Sign));
        Assert.Contains("signaturepad SignPad strokes=1", Do("set SignPad 20,20 120,60"));
        // A failed upload keeps the pad open and names no file.
        Environment.SetEnvironmentVariable("ZALRITIX_S3", Backend.Url);   // a server that refuses the upload
        // The finally restores the s3rver address for the second Save and for later tests.
        try { Assert.Contains("SignaturePage", Do("tap Save")); }
        finally { Environment.SetEnvironmentVariable("ZALRITIX_S3", Backend.S3Url); }
        Assert.Empty(Keys("uploadedfiles/demo/Signature_admin_"));
        // Saved again against the s3rver, the pad closes and one object is stored.
        Assert.DoesNotContain("SignaturePage", Do("tap Save"));
        var png = S3(Assert.Single(Keys("uploadedfiles/demo/Signature_admin_")));
        var pixels = new MemoryStream();
        // A PNG starts with an 8-byte signature and a 25-byte IHDR chunk (4 length, 4 type, 13
        // data, 4 CRC), so the next chunk's length is big-endian at 8 + 25 = 33 and its data
        // starts at 41; that chunk is read as the image data and inflated.
        new ZLibStream(new MemoryStream(png, 41, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(33))), CompressionMode.Decompress).CopyTo(pixels);
        // Each row of the inflated data starts with a filter byte: 300 pixels of 3 bytes plus 1
        // makes 901, so every index that is a multiple of 901 is skipped.
        Assert.Contains((byte)0, pixels.ToArray().Where((_, i) => i % (300 * 3 + 1) != 0));   // a drawn (black) pixel
        Assert.Contains("\"You are attempting to delete a signature. Do you really want to delete this signature?\"", Do("tap " + Trash));
    }

    [Fact]
    public void SizeLimitsOfFilesAndImages()
    {
        NewLeaveRequest("Files");
        Do("tap Add Files");
        // MaxFileUploadSize (File_Size at login: 20) in whole MB: 20 MB is refused, 20 MB less 1 KB goes.
        Assert.Contains("alert \"Welbevik\" \"File size should be less 20 MB.\"", Do("tap Pick file", "answer " + NewFile("big.pdf", 20 << 20)));
        // 20 << 20 less 1024 is 20,971,520 − 1,024 = 20,970,496 bytes, the size checked in S3 on
        // the next line.
        Assert.Contains("\"File under.pdf uploaded successfully\"", Do("answer OK", "tap Pick file", "answer " + NewFile("under.pdf", (20 << 20) - 1024)));
        Assert.Equal(20970496, S3(Assert.Single(Keys("uploadedfiles/demo/under_"))).Length);

        Do("tap Go Back", "tap Sections", "tap Documents", "tap ic_upload.png");
        // 500 * 1024 = 512,000 bytes is refused and one byte less goes: an image at exactly 500 KB
        // is already too big.
        Assert.Contains("alert \"Welbevik\" \"File size should be less 500 KB.\"", Do("tap Pick file", "answer " + NewFile("wide.png", 500 * 1024)));
        Assert.Contains("\"File tall.jpg uploaded successfully\"", Do("answer OK", "tap Pick file", "answer " + NewFile("tall.jpg", 500 * 1024 - 1)));
        // Not jpg/jpeg/png: an image field takes nothing.
        Assert.Contains("\"Uploading file. Please wait...\"", Do("tap Pick file", "answer " + NewFile("scan.pdf", 1000)));
        Assert.Empty(Keys("uploadedfiles/demo/scan_"));
    }

    [Fact]
    public void EncryptedGroupStoresCipherAndDownloadsThePlainFile()
    {
        Backend.Http.PostAsync(Backend.Url + "stand-in/setting/1/File_Encryption/true", null).Result.EnsureSuccessStatusCode();
        NewLeaveRequest("Files");
        foreach (var size in new[] { 3000, 4096 })   // a part block and whole blocks
        {
            var plain = NewFile($"memo{size}.pdf", size);
            Do("tap Add Files", "tap Pick file", "answer " + plain, "tap Go Back");
            var key = Assert.Single(Keys($"uploadedfiles/demo/memo{size}_"));
            Assert.EndsWith("_Enc.pdf", key);
            // The stored object is padded to whole 16-byte blocks, with a full block more when the
            // size is already whole: 3000 gives 187 × 16 + 16 = 3008, and 4096 gives 4112.
            Assert.Equal(size / 16 * 16 + 16, S3(key).Length);
            // Only the first size bytes are compared, so the padding does not decide the check.
            Assert.NotEqual(File.ReadAllBytes(plain), S3(key).Take(size).ToArray());
            // Record 0 with group 11 finds the new file; its entry carries a hex Encryption_Key.
            Assert.Matches("\"Encryption_Key\":\"[0-9A-F]+\"", Versions(0, "11", $"memo{size}.pdf"));
            // memo3000 is the first card and memo4096 the second.
            Do("tap " + Down + (size == 3000 ? " #1" : " #2"), "answer", "answer");
            Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(Path.Combine(Data, $"memo{size}.pdf")));
            // Only the plain file is left in the data folder, not one under the saved _Enc name.
            Assert.False(File.Exists(Path.Combine(Data, key.Split('/').Last())));
        }
        // A file field of the same group: the value carries the key, the download is the plain file.
        var doc = NewFile("leave.pdf", 1234);
        Do("tap Sections", "tap Documents", "tap " + Upload, "tap Pick file", "answer " + doc, "tap Go Back", "tap " + Down, "answer", "answer");
        Assert.EndsWith("_Enc.pdf", Assert.Single(Keys("uploadedfiles/demo/leave_")));
        Assert.Equal(File.ReadAllBytes(doc), File.ReadAllBytes(Path.Combine(Data, "leave.pdf")));
    }

    [Fact]
    public void SavedNamesFollowTheConventions()
    {
        NewLeaveRequest("Files");
        // Spaces become underscores (also in the name shown); the saved name adds _yyyyMMddhhmmssfff before the extension.
        Assert.Contains("\"File my_report.v2.pdf uploaded successfully\"", Do("tap Add Files", "tap Pick file", "answer " + NewFile("my report.v2.pdf", 100)));
        // Only the last dot starts the extension, so .v2 stays in the name before the stamp.
        Assert.Matches(@"^uploadedfiles/demo/my_report\.v2_\d{17}\.pdf$", Assert.Single(Keys("uploadedfiles/demo/my_")));
        // A photo is Capture_<stamp>.jpg.
        var screen = Do("tap Take Photo", "answer " + NewFile("IMG 1.jpg", 100));
        // The shown name already has a stamp, and the saved key adds a second one: [..^4] drops
        // .jpg, and {{17}} is the escaped {17} of the interpolated pattern.
        var shot = Regex.Match(screen, @"File (Capture_\d{17}\.jpg) uploaded successfully").Groups[1].Value;
        Assert.Matches($@"^uploadedfiles/demo/{shot[..^4]}_\d{{17}}\.jpg$", Assert.Single(Keys("uploadedfiles/demo/Capture_")));
        // A name without an extension is not uploaded.
        Assert.Contains("\"Not able to upload the file README\"", Do("tap Pick file", "answer " + NewFile("README", 100)));
        // The same name again is a new version of that file.
        Do("tap Pick file", "answer " + Path.Combine(dir, "my report.v2.pdf"));
        screen = Do("tap Go Back");
        Assert.Single(Regex.Matches(screen, "\"my_report.v2.pdf\""));
        Assert.Matches("\"my_report.v2.pdf\"\\s+label \"2\"[^=]*label \"1\"", Do("tap " + History + " #2"));
        // Deleting the older version leaves the file's card; deleting the newest one takes it off the Files tab.
        Assert.Contains("\"my_report.v2.pdf\"", Do("tap " + Trash + " #2", "answer Yes, Delete", "answer Got It", "tap Go Back"));
        Assert.DoesNotContain("my_report.v2.pdf", Do("tap " + History + " #2", "tap " + Trash, "answer Yes, Delete", "answer Got It", "tap Go Back"));
    }
}
