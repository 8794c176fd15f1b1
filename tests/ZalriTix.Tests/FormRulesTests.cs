/*
 * Drives the record form through scripted steps and checks the screen text each step returns. The
 * admin opens a blank record in a workflow section, sets field values, and the test matches the
 * rendered lines. Type filtering, conditional mandatory, read-only and hidden rules, computed and
 * looked-up fields, table rows with their totals, and duplicate checks are each checked on screen.
 * After a save, they are also checked against the stored record, read back by its number.
 */
using Xunit;

namespace ZalriTix.Tests;

/// <summary>The rules the record form rests on: data-type checks, conditional rules, math and web-API fields,
/// repeating-table rows, the uniqueness check.</summary>
public class FormRulesTests : FormJob
{
    public FormRulesTests(Backend backend) : base(backend) { }

    /// <summary>
    /// Logs in as the admin and walks from the workflow list into a blank record, returning the
    /// chosen section's screen; later steps act on this open form.
    /// </summary>
    string NewForm(string workflow, string section)
    {
        LogIn("admin", "Admin@123");
        return Do("tap Workflows List", $"tap {workflow}", "tap Add New", $"tap {section}");
    }

    [Fact]
    public void TextFieldsKeepToTheirDataTypes()
    {
        NewForm("Leave Request", "Employee Details");
        // Characters outside a field's type are dropped as typed: the trailing dash of the code
        // and the digit after the name never reach the value.
        Assert.Contains("Request_Code \"LR7\"", Do("set Request_Code LR7-"));
        Assert.Contains("Employee_Name \"Ada Lee\"", Do("set Employee_Name Ada Lee2"));
        // Numbers show two decimals, so 12.5 reads 12.50; the newline right after the placeholder
        // proves no error attribute follows.
        Assert.Contains("Allowance \"12.50\" placeholder=\"0.00\"\n", Do("set Allowance 12.5"));
        // 20000 is still formatted with grouping but flagged, so the field's allowed range stops
        // below it.
        Assert.Contains("Allowance \"20,000.00\" placeholder=\"0.00\" error=\"Invalid Input\"", Do("set Allowance 20000"));
        Assert.Contains("Email \"ada@\" placeholder=\"Enter Value\" error=\"Invalid Email\"", Do("set Email ada@"));
        // Table amounts get the same number check, and a second dot makes the input invalid.
        Assert.Contains("G1_Amount \"1.2.3\" placeholder=\"0.00\" error=\"Invalid Input\"", Do("tap Tables", "tap Expenses", "set G1_Amount 1.2.3"));
        Assert.Contains("G1_Amount \"12.00\" placeholder=\"0.00\"\n", Do("set G1_Amount 12"));
        Do("tap Expenses", "tap Sections");
        // A value out of its range blocks the submit like a missing one.
        Assert.Contains("Please fill all mandatory fields.", Do("set Email ada@demo.example", "tap Casual", "set From_Date 2026-12-01",
            "set To_Date 2026-12-02", "set Reason Trip", "tap Tables", "tap Expenses", "set G1_Item Taxi", "tap Submit"));
    }

    [Fact]
    public void ConditionalMandatoryFollowsTheLeaveType()
    {
        NewForm("Leave Request", "Documents");
        // An asterisk label directly under a field's label is how the screen marks that field
        // mandatory.
        const string star = "label \"Supporting Document\"\nlabel \"*\"";
        Assert.DoesNotContain(star, Do("tap Employee Details"));
        // Choosing Sick makes the document required, and switching to Earned drops the requirement
        // again.
        Assert.Contains(star, Do("tap Sick"));
        Assert.DoesNotContain(star, Do("tap Earned"));
    }

    [Fact]
    public void ConditionalReadOnlyAndInvisibleFollowTheirFields()
    {
        NewForm("Purchase Request", "Item Details");
        // A quantity of 150 locks the unit price and 100 unlocks it, so the rule's threshold lies
        // between the two.
        Assert.Contains("Unit_Price \"\" placeholder=\"0.00\" disabled", Do("set Quantity 150"));
        Assert.Contains("Unit_Price \"\" placeholder=\"0.00\"\n", Do("set Quantity 100"));
        Assert.DoesNotContain("Needed_By", Do("set Vendor Initech"));
        Assert.Contains("date Needed_By", Do("set Vendor Globex"));
    }

    [Fact]
    public void StatusButtonsDriveRulesOnTheApprovalStatus()
    {
        LogIn("mary@demo.example", "Mary@123");
        const string star = "label \"Vendor City\"\nlabel \"*\"";
        // In record 1004, Vendor City starts out required; Rejected drops the star and Approved
        // restores it, so the rule reads the status these buttons set.
        Assert.Contains(star, Do("tap 1004", "tap Item Details"));
        Assert.DoesNotContain(star, Do("tap Approvals", "tap Rejected", "tap Sections"));
        Assert.Contains(star, Do("tap Approvals", "tap Approved", "tap Sections"));
    }

    [Fact]
    public void MathAndWebApiFieldsFollowTheirInputs()
    {
        NewForm("Purchase Request", "Item Details");
        var s = Do("set Quantity 3", "set Unit_Price 25.5", "set Vendor Globex");
        // 3 × 25.5 gives 76.50, and the words field spells out the same total.
        Assert.Contains("Total \"76.50\"", s);
        Assert.Contains("Total_Words \"Seventy Six point Five Zero \"", s);
        Assert.Contains("Vendor_City \"Springfield\"", s);
        // Changing one input recomputes the total: 2 × 25.5 = 51.00.
        Assert.Contains("Total \"51.00\"", Do("set Quantity 2"));
        // An attachment is mandatory for this workflow.
        Assert.Contains("A document must be attached before saving this request.", Do("set Item Chairs", "tap Submit"));
    }

    [Fact]
    public void TableRowsAreAddedTotalledDeletedAndStored()
    {
        NewForm("Leave Request", "Tables");
        var s = Do("tap Expenses", "set G1_Item Taxi", "set G1_Amount 40", "tap Add New", "set G1_Item#2 Hotel", "set G1_Amount#2 110.5",
            "tap Add New", "set G1_Item#3 Meal", "set G1_Amount#3 9.5");
        // Each Add New appends a numbered row, and fields of row n after the first are addressed
        // as Name#n.
        Assert.Contains("label \"Row 3\"", s);
        // The footer sums every row: 40 + 110.5 + 9.5 = 160.00.
        Assert.Contains("G1_Amount Total \"160.00\"", s);
        // Tapping the glyph suffixed #2 deletes the second row, so the third is renumbered Row 2
        // and the total becomes 40 + 9.5 = 49.50.
        s = Do("tap \uF1F8#2");
        Assert.DoesNotContain("Row 3", s);
        Assert.Contains("label \"Row 2\"\nlabel \"Item\"\nlabel \"*\"\nextendedmaterialtextfield G1_Item \"Meal\"", s);
        Assert.Contains("G1_Amount Total \"49.50\"", s);
        // The first draft gets number 5001, and the stored table keeps the two remaining rows in
        // order.
        Assert.Contains("Request #5001 has been saved.", Do("tap Save as Draft"));
        var rows = Record(5001).GetProperty("r").GetProperty("Tables").GetProperty("G1");
        Assert.Equal(new[] { "Taxi", "Meal" }, rows.EnumerateArray().Select(r => r.GetProperty("G1_Item").GetString()));
        // Deleting the only row leaves one blank row.
        Assert.Contains("G1_Item \"\"", Do("tap OK", "tap Add New", "tap Tables", "tap Expenses", "set G1_Item Taxi", "tap \uF1F8"));
    }

    [Fact]
    public void TableTotalFollowsEveryRowOfANewAndOfAnOpenedRequest()
    {
        NewForm("Leave Request", "Tables");
        Assert.Contains("G1_Amount Total \"40.00\"", Do("tap Expenses", "set G1_Item Taxi", "set G1_Amount 40"));
        // The two-row draft is saved, closed and reopened, so the total must be rebuilt from the
        // loaded rows: 40 + 110.5 = 150.50.
        var s = Do("tap Add New", "set G1_Item#2 Hotel", "set G1_Amount#2 110.5", "tap Save as Draft", "tap OK", "tap 5001", "tap Details", "tap Tables", "tap Expenses");
        Assert.Contains("G1_Amount Total \"150.50\"", s);
        // Editing row 2 of the reopened request gives 40 + 60 = 100.00, and the save stores that
        // sum in its own field.
        Assert.Contains("G1_Amount Total \"100.00\"", Do("set G1_Amount#2 60"));
        Do("tap Save as Draft");
        Assert.Equal("100.00", Value(Record(5001), "Expenses_Total"));
    }

    [Fact]
    public void UniqueValuesAreCheckedAcrossRecordsAndTableRows()
    {
        NewForm("Leave Request", "Employee Details");
        // A request code already held by another record raises an alert on save.
        Assert.Contains("alert \"Welbevik Alert\" \"Request Code 'LR1001' already exists.\"", Do("set Request_Code LR1001", "tap Save as Draft"));
        // The refused save leaves no record 5001, so reading it fails with a not-found status.
        Assert.Contains("404", Assert.ThrowsAny<Exception>(() => Record(5001)).ToString());
        // Backs out to an existing enquiry and adds a second product row that repeats the first
        // row's code.
        var s = Do("answer OK", "back", "back", "tap Obretec Enquiry", "tap 1005", "tap Details", "tap Tables", "tap Products", "tap Add New",
            "set G1_31_Product_Code#2 P-CP100", "set G1_31_ObretecQuantity#2 1", "tap Save as Draft");
        Assert.Contains("alert \"Welbevik Alert\" \"Product Code 'P-CP100' is repeated in the table.\"", s);
        // The save is refused, so the stored table still has its single row.
        Assert.Equal(1, Record(1005).GetProperty("r").GetProperty("Tables").GetProperty("G1").GetArrayLength());
    }
}
