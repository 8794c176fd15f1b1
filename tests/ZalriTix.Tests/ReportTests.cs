/*
 * Runs table and system reports through their filter popups and checks the echoed filter label and
 * the web table that come back. Shared Excel files are opened to read their first sheet. Date
 * filters must go month first with slashes, whatever the user's date format or the thread culture,
 * which one test swaps and restores. The last test calls ReportBuilder.BindTable directly on JSON
 * rows and compares its HTML.
 */
using System.Globalization;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalriTix.Helpers;

namespace ZalriTix.Tests;

/// <summary>Reports (table reports, system reports, share as Excel) and ReportBuilder's table.</summary>
public class ReportTests : Job
{
    public ReportTests(Backend backend) : base(backend) { }

    /// <summary>
    /// Shown as a label in place of the table when a search matches nothing.
    /// </summary>
    const string NoData = "We found no data matching your query. Try adding less filters and search again.";

    // The text of the shared sheet: the file the Share dialog names, downloaded into the app's data folder.
    string Shared(string screen)
    {
        // Single fails unless exactly one share alert is on screen; the path is the text after ":
        // " up to the next quote.
        var path = screen.Split('\n').Single(l => l.StartsWith("alert \"Share\"")).Split(": ")[1].Split('"')[0];
        // The shared file must have been written inside the app's data folder.
        Assert.StartsWith(Data, path);
        // An xlsx file is a zip package, so the first worksheet's XML is read straight from its
        // entry and searched for cell text.
        using var zip = ZipFile.OpenRead(path);
        return new StreamReader(zip.GetEntry("xl/worksheets/sheet1.xml").Open()).ReadToEnd();
    }

    [Fact]
    public void TableReportFiltersAndSharesAsExcel()
    {
        LogIn("admin", "Admin@123");
        var list = Do("tap Reports");
        Assert.Contains("- label \"Leave Register\"\n    label \"Leave Request\"\n    label \"All leave requests\"", list);
        var popup = Do("tap Leave Register");
        Assert.Contains("extendedmaterialtextfield Employee_Name \"\" placeholder=\"Enter Value\"", popup);
        Assert.Contains("label \"From Date Start\"", popup);
        var screen = Do("set Employee_Name john", "set From_Date_Start 2026-11-15", "tap Search");
        // Typed filters are echoed in a label, with the date written month first.
        Assert.Contains("label \" Employee Name - john, From Date - 11/15/2026\"", screen);
        // Only the row matching both filters is in the table, and the shared sheet likewise leaves
        // out 1002.
        Assert.Contains("web \"ID | Employee Name | Department | Leave Type | From Date | To Date | Days | Stage | Initiator | 1001 | John Doe | IT | Casual | 12/01/2026 | 12/03/2026 | 2 | Manager Approval | john\"", screen);
        var sheet = Shared(Do("tap ShareReport"));
        Assert.Contains("<t>1001</t>", sheet);
        Assert.DoesNotContain("<t>1002</t>", sheet);
    }

    [Fact]
    public void SystemReportRunsThenSharesThenRunsAgain()
    {
        LogIn("admin", "Admin@123");
        var popup = Do("tap Reports", "tap System Reports", "tap Pending Requests", "set ddlWorkflows Leave Request");
        // Picking a workflow fills the users picker, with All listed first.
        Assert.Contains("picker ddlUsers \"\" title=\"User\" items=\"All|admin|john|mary@demo.example|sam\"", popup);
        var screen = Do("set ddlUsers mary@demo.example", "tap Search");
        Assert.Contains("web \"Request ID | Pending At | Pending With | Since | 1001 | Manager Approval | mary@demo.example | 11/28/2026 10:20 AM\"", screen);
        Assert.Contains("<t>mary@demo.example</t>", Shared(Do("tap ShareReport")));
        // After a share, a search shows its table again (the share flag is not left on).
        screen = Do("answer OK", "tap Filter", "set ddlWorkflows Leave Request", "set ddlUsers john", "tap Search");
        Assert.Contains($"label \"{NoData}\"", screen);
        Assert.DoesNotContain("-- dialog --", screen);
    }

    [Fact]
    public void EachSystemReportAnswersFromTheStoredRecords()
    {
        LogIn("admin", "Admin@123");
        Do("tap Reports", "tap System Reports");
        // Each tuple names a system report, the filter steps it needs after the workflow is
        // chosen, and a slice of the table it must show. Back returns to the report list before
        // the next one.
        foreach (var (report, lines, shows) in new[]
        {
            ("Approver Performance Report", new[] { "set dtStart 2026-11-03", "set dtEnd 2026-11-03" }, "Approver | Approved | Rejected | Total | Mary Major | 1 | 0 | 1\""),
            ("Audit Trail Report", new[] { "set ddlRecords 1002" }, "| 11/03/2026 11:00 AM | Manager Approval | Approved | Mary Major | Get well soon |"),
            ("Completed Requests", new string[0], "Completed On | 1002 | john | 11/02/2026 09:00 AM | 11/04/2026 04:00 PM\""),
            ("Current Status", new[] { "set dtStart 2026-12-01", "set dtEnd 2026-12-31" }, "Status | 1003 | john | 12/10/2026 08:00 AM | Leave Initiation | Draft\""),
            ("Pending Requests", new[] { "set ddlUsers All" }, "Since | 1001 | Manager Approval | mary@demo.example |"),
            ("Workflow Performance", new string[0], "Pending | Leave Initiation | 2 | 0 | Manager Approval | 1 | 1 | HR Approval | 1 | 0\""),
        })
        {
            // The report tap and the workflow choice come first, then that report's own filter
            // steps.
            Do(new[] { "tap " + report, "set ddlWorkflows Leave Request" }.Concat(lines).ToArray());
            Assert.Contains(shows, Do("tap Search"));
            Do("back");
        }
    }

    [Fact]
    public void ReportWithoutFiltersRunsAndNoMatchSaysSo()
    {
        LogIn("admin", "Admin@123");
        // A report with no filter fields still searches and lists every stored record.
        var screen = Do("tap Reports", "tap Employee Directory", "tap Search");
        Assert.Contains("web \"ID | Employee No | Employee Name | Department | Stage | Initiator | 1101 | E001 | Ada Admin | HR | Employees | admin | 1102 |", screen);
        screen = Do("back", "tap Leave Register", "set Employee_Name nobody", "tap Search");
        Assert.Contains("label \" Employee Name - nobody\"", screen);
        Assert.Contains($"label \"{NoData}\"", screen);
    }

    [Fact]
    public void DateFiltersGoAsMonthFirstWhateverTheUsersFormat()
    {
        LogIn("john", "John@123"); // dd/mm/yyyy
        // Filters travel month first while the table shows dates day first for this user; 1002
        // falls outside the range.
        var screen = Do("tap Reports", "tap Leave Register", "set From_Date_Start 2026-11-15", "set From_Date_End 2026-12-02", "tap Search");
        Assert.Contains("label \" From Date - 11/15/2026, From Date - 12/02/2026\"", screen);
        Assert.Contains("| 1001 | John Doe | IT | Casual | 01/12/2026 |", screen);
        Assert.DoesNotContain("1002", screen);
    }

    [Fact]
    public void DateFiltersGoWithSlashesWhateverThePhonesLanguage()
    {
        var culture = CultureInfo.DefaultThreadCurrentCulture;
        // A German culture would format dates with dots, so it is set for new threads and restored
        // in finally for the tests that follow.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
        try
        {
            LogIn("john", "John@123");
            var screen = Do("tap Reports", "tap Leave Register", "set From_Date_Start 2026-11-15", "set From_Date_End 2026-12-02", "tap Search");
            Assert.Contains("label \" From Date - 11/15/2026, From Date - 12/02/2026\"", screen);
            Assert.Contains("| 1001 | John Doe | IT | Casual |", screen);
        }
        finally
        {
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }
    }

    [Fact]
    public void ReportBuilderTableHeadsWithTheFirstRowsKeysAndRightAlignsNumbers()
    {
        // Heads come from the first row's keys; numeric strings, decimals and negatives included,
        // get the int class, while dates, text and empty cells do not.
        var rows = JArray.Parse("[{\"ID\":\"7\",\"Item\":\"Laptop\",\"Total\":\"2400.50\",\"Due\":\"12/20/2026\"},{\"ID\":\"8\",\"Item\":\"Desk\",\"Total\":\"-3\",\"Due\":\"\"}]");
        Assert.Equal("<table name='tblTableContent' id='tblTableContent'><thead><tr><th>ID</th><th>Item</th><th>Total</th><th>Due</th></tr></thead><tbody>"
            + "<tr><td class='int'>7</td><td>Laptop</td><td class='int'>2400.50</td><td>12/20/2026</td></tr>"
            + "<tr><td class='int'>8</td><td>Desk</td><td class='int'>-3</td><td></td></tr></tbody></table>", new ReportBuilder().BindTable(rows));
        // An empty array yields an empty string, not an empty table.
        Assert.Equal("", new ReportBuilder().BindTable(new JArray()));
        // Keys and values are both HTML-encoded.
        Assert.Contains("<th>Item &amp; Size</th></tr></thead><tbody><tr><td>Nuts &amp; Bolts &lt;M6&gt;</td></tr>",
            new ReportBuilder().BindTable(JArray.Parse("[{\"Item & Size\":\"Nuts & Bolts <M6>\"}]")));
    }
}
