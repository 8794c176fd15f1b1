/*
 * Drives the record form end to end through text commands and checks both the returned screen text
 * and the record the backend stores. FormJob adds readers that parse a stored record's JSON and
 * step into its "r" branch. Each test logs in, runs a command sequence through Do, asserts on the
 * screen dump, then reads the record back with those readers. The tests rely on existing records
 * by number, such as 1001, 1003 and 1005, and on their starting state, such as 1001 holding two
 * comments.
 */
using System.Globalization;
using System.Text.Json;
using Xunit;

namespace ZalriTix.Tests;

/// <summary>A job on the record form: a demo user logs in; the stored record is read back from the backend.</summary>
public abstract class FormJob : Job
{
    protected FormJob(Backend backend) : base(backend) { }

    /// <summary>
    /// Fetches the record by id and parses the response body, so every assertion sees what the
    /// backend holds rather than what the form displays.
    /// </summary>
    protected JsonElement Record(int id) => JsonDocument.Parse(Backend.Get("stand-in/record/" + id)).RootElement;
    /// <summary>
    /// Reads r.Values[field] as a string; GetProperty throws KeyNotFoundException if any level is
    /// absent, and GetString throws if the value is not a JSON string or null.
    /// </summary>
    protected static string Value(JsonElement rec, string field) => rec.GetProperty("r").GetProperty("Values").GetProperty(field).GetString();
    /// <summary>
    /// Indexes r.Steps by position, so i = 1 is the second approval step; an index past the end
    /// throws.
    /// </summary>
    protected static JsonElement Step(JsonElement rec, int i) => rec.GetProperty("r").GetProperty("Steps")[i];
}

/// <summary>The record form's jobs, from the start: new request, open/edit, approve/reject, PDF, comment, inventory.</summary>
public class RecordFormTests : FormJob
{
    public RecordFormTests(Backend backend) : base(backend) { }

    [Fact]
    public void NewRequestAsksForMandatoryFieldsThenIsStored()
    {
        LogIn("admin", "Admin@123");
        var s = Do("tap Workflows List", "tap Leave Request", "tap Add New", "tap Employee Details");
        Assert.Contains("Employee_No \"E001\"", s);
        Assert.Contains("picker Department \"HR\"", s);
        // The editor opens again on the text written last, not on the text the form was built with.
        Assert.Contains("prompt \"HTML editor\" \"HTML text\" value=\"<p>One</p>\"", Do("tap Notes", "tap Open HTML Editor", "answer <p>One</p>", "tap Open HTML Editor"));
        Do("answer");
        s = Do("set Employee_Name", "tap Submit");
        // A cleared mandatory field is flagged in place with "* Required" as well as through the
        // alert on the next line.
        Assert.Contains("Employee_Name \"\" placeholder=\"Enter Value\" error=\"* Required\"", s);
        Assert.Contains("alert \"Welbevik Alert\" \"Please fill all mandatory fields.\"", s);
        // The alert must be answered with OK before the form accepts further edits.
        s = Do("answer OK", "set Employee_Name Ada Admin", "tap Casual", "set From_Date 2026-12-01", "set To_Date 2026-12-04",
            "set Reason Trip home", "tap Tables", "tap Expenses", "set G1_Item Taxi", "set G1_Amount 40", "tap Submit");
        Assert.Contains("label \"Request #5001 has been sent to Manager Approval.\"", s);
        // The new request appears in the list once the group filter is switched to the stage it
        // was sent to.
        Assert.Contains("label \"5001\"", Do("tap OK", "set ddlGrpList Manager Approval"));
        var rec = Record(5001);
        Assert.Equal("Casual", Value(rec, "Leave_Type"));
        Assert.Equal("2026-12-04", Value(rec, "To_Date"));
        // Days is stored, not entered: the span from the 1st to the 4th stores 3, the difference
        // between the dates rather than an inclusive count of four.
        Assert.Equal("3", Value(rec, "Days"));
        // A multi-select field left at its default value stores that value.
        Assert.Equal("Word", Value(rec, "Skills"));
        // Grid rows are stored under r.Tables keyed by grid name, each row an object keyed by
        // column name.
        Assert.Equal("Taxi", rec.GetProperty("r").GetProperty("Tables").GetProperty("G1")[0].GetProperty("G1_Item").GetString());
    }

    [Fact]
    public void DraftIsOpenedEditedAndResubmittedAndACompletedRecordIsReadOnly()
    {
        LogIn("john", "John@123");
        var s = Do("tap Workflows List", "tap Leave Request", "tap 1003", "tap Details", "tap Employee Details");
        Assert.Contains("== # 1003 ==", s);
        // A stored Earned choice is shown by the filled marker under that radio button.
        Assert.Contains("radiobutton \"Earned\" tap\nlabel \"◉\"", s);
        Assert.Contains("editor Reason \"Vacation (draft)\"", s);
        s = Do("set From_Date 2026-12-20", "set To_Date 2026-12-24", "tap Tables", "tap Expenses", "set G1_Item Fuel", "tap Submit");
        Assert.Contains("Request #1003 has been sent to Manager Approval.", s);
        var rec = Record(1003);
        Assert.Equal("2026-12-20", Value(rec, "From_Date"));
        // Submitting a draft clears its Draft flag in the stored record.
        Assert.False(rec.GetProperty("r").GetProperty("Draft").GetBoolean());

        s = Do("tap OK", "set ddlGrpList Completed", "tap 1002", "tap Details", "tap Approvals");
        Assert.Contains("button \"Export PDF\"", s);
        // A completed record offers export but no Submit, which is what makes it read-only here.
        Assert.DoesNotContain("\"Submit\"", s);
        Assert.Contains("label R_Status2 \"Approved\"\nlabel \"By Mary Major\"", s);
        s = Do("tap ic_map.png");
        Assert.Contains("== (MapView) ==\n  pin \"Mary Major\" \"Chennai, India\" 13.0827,80.2707", s);
        Assert.DoesNotContain("Enter comments here", Do("tap Go Back", "tap Comments"));
    }

    [Fact]
    public void StageIsApprovedWithCommentAndLocationAndRejectionSendsBack()
    {
        LogIn("mary@demo.example", "Mary@123");
        var s = Do("tap 1001");
        // Opening a record asks for a location first; the answer is stored with the approval step.
        Assert.Contains("prompt \"Location\"", s);
        s = Do("answer 13.0827,80.2707", "tap Approvals");
        Assert.Contains("label \"Current Location\"\n  pin \"mary@demo.example\"", s);
        s = Do("tap Approved", "set Approval_Comments Enjoy the break", "tap Submit");
        Assert.Contains("Request #1001 has been sent to HR Approval.", s);
        // Step 1 is the stage this user approves; step 0 is the submission.
        var step = Step(Record(1001), 1);
        Assert.Equal("Approved", step.GetProperty("Status").GetString());
        Assert.Equal("Enjoy the break", step.GetProperty("Comments").GetString());
        Assert.Equal("13.0827,80.2707", step.GetProperty("Location").GetString());

        s = Do("tap OK", "tap 1004", "tap Approvals", "tap Rejected", "set Approval_Comments Too expensive", "tap Submit");
        Assert.Contains("Request #1004 has been sent to Purchase Request.", s);
        // After a rejection the record leaves this user's list.
        Assert.DoesNotContain("1004", Do("tap OK"));
        var rec = Record(1004);
        // Rejection returns the record to stage 0, while step 1 keeps the Rejected status.
        Assert.Equal(0, rec.GetProperty("r").GetProperty("Stage").GetInt32());
        Assert.Equal("Rejected", Step(rec, 1).GetProperty("Status").GetString());
    }

    [Fact]
    public void APhoneInAnotherLanguageStoresDatesAndLocationsAsTheBackendReadsThem()
    {
        var culture = CultureInfo.DefaultThreadCurrentCulture;
        // German formatting uses a comma as decimal separator and a different date order, so a
        // value formatted with the current culture would no longer match the strings asserted
        // below.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
        try
        {
            LogIn("admin", "Admin@123");
            var s = Do("tap Workflows List", "tap Leave Request", "tap Add New", "tap Employee Details", "tap Casual", "set From_Date 2026-12-01",
                "set To_Date 2026-12-04", "set Reason Trip home", "tap Tables", "tap Expenses", "set G1_Item Taxi", "set G1_Amount 40", "tap Submit");
            Assert.Contains("label \"Request #5001 has been sent to Manager Approval.\"", s);
            Assert.Equal("2026-12-04", Value(Record(5001), "To_Date"));

            Do("tap OK", "tap Logout");
            LogIn("mary@demo.example", "Mary@123", start: false);
            Do("tap 1001", "answer 13.0827,80.2707", "tap Approvals", "tap Approved", "tap Submit");
            Assert.Equal("13.0827,80.2707", Step(Record(1001), 1).GetProperty("Location").GetString());
        }
        finally
        {
            // Restores the saved default so later tests are not run under the German culture.
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }
    }

    [Fact]
    public void PdfExportIsDownloadedFromTheFileStore()
    {
        LogIn("john", "John@123");
        var s = Do("tap Workflows List", "tap Leave Request", "set ddlGrpList Completed", "tap 1002", "tap Details", "tap Export PDF");
        Assert.Contains("alert \"Toast\" \"Creating file...\"", s);
        Assert.Contains("The file  has been downloaded to Device's download folder.", s);
        // Assert.Single fails on zero or several matches; the wildcard absorbs whatever follows
        // the record number in the file name.
        var pdf = Assert.Single(Directory.GetFiles(Data, "LeaveRequest_1002_*.pdf"));
        var text = File.ReadAllText(pdf);
        // The file is read as text, which is enough to find the "%PDF" header and the request
        // heading.
        Assert.StartsWith("%PDF", text);
        Assert.Contains("Request #1002", text);
    }

    [Fact]
    public void CommentIsStoredAndAnEmptyOneIgnored()
    {
        LogIn("mary@demo.example", "Mary@123");
        Do("tap 1001", "answer 13.0827,80.2707", "tap Comments", "tap send.png");
        // Sending with an empty entry adds nothing, so the count stays at the two comments the
        // record already holds.
        Assert.Equal(2, Record(1001).GetProperty("comments").GetArrayLength());
        var s = Do("set Enter comments here Checked the calendar", "tap send.png");
        Assert.Contains("label \"Checked the calendar\"", s);
        Assert.Contains("entry \"\" placeholder=\"Enter comments here\"", s);
        // A new comment is appended after the existing ones, so it lands at index 2.
        Assert.Equal("Checked the calendar", Record(1001).GetProperty("comments")[2].GetProperty("Text").GetString());
    }

    [Fact]
    public void InventoryListsTheStockAndRefusesTooLargeAQuantity()
    {
        LogIn("admin", "Admin@123");
        var s = Do("tap Workflows List", "tap Obretec Enquiry", "tap 1005", "tap Details", "tap Check Inventory");
        Assert.Contains("== (InventoryPopup) ==", s);
        // The popup lists each stock item as category, code and quantity; the product shown has 10
        // in stock.
        Assert.Contains("  - label \"Pumps\"\n    label \"CP-100\"\n    label \"10\"", s);
        s = Do("tap Close", "tap Tables", "tap Products", "set G1_31_ObretecQuantity 15", "tap Submit");
        Assert.Contains("You do not have enough quantity in stock. Please enter the correct quantity and try again.", s);
        // With 15 against a stock of 10 the submit is refused, and the stored quantity stays at
        // its earlier 5.
        Assert.Equal("5", Record(1005).GetProperty("r").GetProperty("Tables").GetProperty("G1")[0].GetProperty("G1_31_ObretecQuantity").GetString());
    }
}
