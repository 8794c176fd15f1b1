/*
 * Exercises the Workflows List and a workflow's record list through the app, then checks the
 * backend directly. Workflows signs in and opens the list. Post sends a JSON body built by string
 * concatenation, so each fields argument must begin with a comma, and it returns the raw reply, in
 * which inner quotes arrive escaped. Ids reads one stage's records this way, and Post also stands
 * in for changes made from another phone, to test refresh and records that vanished meanwhile.
 */
using System.Text;
using Xunit;

namespace ZalriTix.Tests;

/// <summary>Workflows List, a workflow's record list (stages, search, refresh, expand, Details, add new),
/// clone, delete, and the template library.</summary>
public class WorkflowTests : Job
{
    public WorkflowTests(Backend backend) : base(backend) { }

    // Signs in to the paid demo client and opens the Workflows List.
    string Workflows(string user = "admin", string pwd = "Admin@123")
    {
        LogIn(user, pwd);
        return Do("tap Workflows List");
    }

    // The backend's record list of a stage, as the admin sees it.
    string Ids(string grp) => Post("getgrouprecordslist", $",\"grpid\":\"{grp}\",\"search\":null");

    // A call of the app's own API, made by the admin elsewhere (another phone).
    string Post(string name, string fields = "") => Backend.Http.PostAsync(Backend.Url + "us/" + name + "/", new StringContent(
        "{\"client\":\"demo\",\"username\":\"admin\",\"key\":\"k\"" + fields + "}", Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;

    [Fact]
    public void WorkflowsAndLookupsAreListedAndOpen()
    {
        var screen = Workflows();
        Assert.Contains("label \"Leave Request\"", screen);
        Assert.Contains("label \"Purchase Request\"", screen);
        Assert.Contains("label \"Obretec Enquiry\"", screen);
        // Lookups such as Employees are kept out of the workflow list and shown only under
        // Lookups.
        Assert.DoesNotContain("label \"Employees\"", screen);
        Assert.Contains("label \"Employees\"", Do("tap Lookups"));
        screen = Do("tap Workflows", "tap Purchase Request");
        Assert.Contains("== Purchase Request ==", screen);
        // The picker starts on the first stage, whose name matches the workflow's, and lists the
        // stages separated by bars.
        Assert.Contains("picker ddlGrpList \"Purchase Request\" title=\"Select Stage\" items=\"Purchase Request|Manager Approval|Completed\"", screen);
    }

    [Fact]
    public void AWorkflowWhoseStagesCannotBeLoadedSaysSo()
    {
        Workflows("john", "John@123");
        // The admin takes john's roles away meanwhile, so the workflow's stages come back empty.
        Post("updateuserdata", ",\"userlogin\":\"john\",\"roleid\":\"\",\"email\":\"john@demo.example\",\"userfullname\":\"John Doe\"");
        // The stage list is loaded while the main thread waits; its failure alert must not wait for that thread.
        var opening = Task.Run(() => Do("tap Leave Request"));
        // The one-minute bound turns a hang into a failing assertion, and Result is read only
        // after the task has finished.
        Assert.True(opening.Wait(TimeSpan.FromMinutes(1)), "the app hangs");
        Assert.Contains("\"Oops! Unable to get record data. Please check your internet connection and try again.\"", opening.Result);
    }

    [Fact]
    public void RecordListFindsRecordsOfTheChosenStage()
    {
        Workflows();
        var screen = Do("tap Leave Request");
        // Nested labels are indented under the record id, which ties record 1003 to its Draft
        // status.
        Assert.Contains("label \"1003\"\n    label \"Draft\"", screen);
        Assert.Contains("== Initiate ==", Do("tap Add New"));
        Assert.Contains("toolbar \"Add New\"", Do("back"));
        screen = Do("set ddlGrpList Manager Approval");
        // Add New shows on the first stage but not on Manager Approval.
        Assert.DoesNotContain("Add New", screen);
        Assert.Contains("label \"1 Records\"", screen);
        Assert.Contains("label \"1001\"\n    label \"Employee Name\"\n    label \"John Doe\"", screen);
        // A search with no match empties the list, and clearing the field brings the stage's
        // records back.
        Assert.Contains("label \"No Records\"", Do("set srchRecords Sick", "tap srchRecords"));
        Assert.Contains("label \"1001\"", Do("set srchRecords"));
        Assert.Contains("label \"No Records\"", Do("set ddlGrpList HR Approval"));
        Assert.Contains("label \"1002\"", Do("set ddlGrpList Completed"));
        screen = Do("set ddlGrpList Manager Approval");
        // The Details button appears only once a record card is tapped open.
        Assert.DoesNotContain("button \"Details\"", screen);
        screen = Do("tap 1001");
        Assert.Contains("label \"Casual\"", screen);
        Assert.Contains("button \"Details\"", screen);
        Assert.Contains("== # 1001 ==", Do("tap Details"));
    }

    [Fact]
    public void CloneAddsACopyAndCancelDoesNothing()
    {
        Workflows();
        Do("tap Leave Request", "tap 1003", "tap Clone", "answer Cancel");
        // After the cancelled clone, no record 5001 exists in group 11 on the backend.
        Assert.DoesNotContain("5001", Ids("11"));
        var screen = Do("tap Clone");
        Assert.Contains("alert \"Clone Record?\"", screen);
        Assert.Contains("alert \"Welbevik Alert\" \"Record cloned successfully\"", Do("answer Yes, Clone"));
        screen = Do("answer OK");
        Assert.Contains("label \"2 Records\"", screen);
        Assert.Contains("label \"5001\"", screen);
        // The raw reply carries the record as escaped JSON inside a string, hence the backslashed
        // quotes.
        Assert.Contains("\\\"ID\\\":\\\"5001\\\"", Ids("11"));
    }

    [Fact]
    public void DeleteRemovesTheRecordAndCancelDoesNothing()
    {
        Workflows();
        Do("tap Leave Request", "tap 1003", "tap Delete", "answer Cancel");
        Assert.Contains("1003", Ids("11"));
        Assert.Contains("alert \"Delete Record?\" \"You are attempting to delete a record. Do you really want to delete this record?\"", Do("tap Delete"));
        Assert.Contains("\"Record deleted successfully\"", Do("answer Yes, Delete"));
        Assert.Contains("label \"No Records\"", Do("answer OK"));
        // The deleted record is gone from the backend, not just from the screen.
        Assert.DoesNotContain("1003", Ids("11"));
    }

    [Fact]
    public void TemplateImportedFromTheLibraryIsListed()
    {
        Workflows();
        var screen = Do("tap Add Workflow");
        Assert.Contains("label \"Welcome to Welbevik\"", screen);
        Assert.Contains("label \"IT Helpdesk Ticket\"", screen);
        screen = Do("tap Finance");
        Assert.Contains("label \"Expense Reimbursement\"", screen);
        // Picking a category narrows the library to its own templates.
        Assert.DoesNotContain("Leave Management", screen);
        Assert.Contains("label \"Claim expenses with an itemised table.\"", Do("tap Expense Reimbursement"));
        Assert.Contains("Your workflow has been created successfully", Do("tap Use this Workflow"));
        screen = Do("answer OK");
        Assert.Contains("label \"Expense Reimbursement\"", screen);
        Assert.Contains("== Expense Reimbursement ==", Do("tap Expense Reimbursement"));
    }

    [Fact]
    public void RecordButtonsFollowTheStageAndTheUser()
    {
        // Mary logs in by her email and, holding Employee and Manager roles, sees the first stage
        // under another name and no Clone or Delete buttons.
        Workflows("mary@demo.example", "Mary@123");
        var screen = Do("tap Leave Request");
        Assert.Contains("items=\"Leave Initiation|Manager Approval|Completed\"", screen);
        Assert.Contains("toolbar \"Add New\"", screen);
        screen = Do("set ddlGrpList Manager Approval", "tap 1001");
        Assert.Contains("button \"Details\"", screen);
        Assert.DoesNotContain("button \"Clone\"", screen);
        Assert.DoesNotContain("button \"Delete\"", screen);
        Assert.DoesNotContain("Add New", screen);
    }

    [Fact]
    public void RefreshShowsWhatChangedElsewhereAndOneCardOpensAtATime()
    {
        Workflows();
        Assert.Contains("label \"1 Records\"", Do("tap Leave Request"));
        // The clone is made outside the app, so only the list's refresh can reveal 5001.
        Post("clonerecord", ",\"groupid\":\"11\",\"recordid\":\"1003\"");
        var screen = Do("tap list");
        Assert.Contains("label \"2 Records\"", screen);
        Assert.Contains("label \"5001\"", screen);
        screen = Do("tap 1003", "tap 5001");
        // Splitting on the button text yields one more piece than there are buttons, so a single
        // piece after the first means one open card; its place before 1003's label shows that the
        // card belongs to 5001, listed above.
        Assert.Single(screen.Split("button \"Details\"").Skip(1));
        Assert.True(screen.IndexOf("button \"Details\"") < screen.IndexOf("label \"1003\""));
        // Tapping the open card again closes it, and a further tap reopens it.
        Assert.DoesNotContain("button \"Details\"", Do("tap 5001"));
        Assert.Contains("button \"Details\"", Do("tap 5001"));
    }

    [Fact]
    public void CloneOrDeleteOfARecordGoneMeanwhileFails()
    {
        Workflows();
        Do("tap Leave Request", "tap 1003");
        Post("deleterecord", ",\"groupid\":\"11\",\"recordid\":\"1003\"");
        // With the record deleted elsewhere, clone and delete each fail with their own error code,
        // and the list still shows 1003 afterwards.
        Assert.Contains("\"Oops! Not able to clone a record. Error Code - 35\"", Do("tap Clone", "answer Yes, Clone"));
        Assert.Contains("\"Oops! Not able to delete a record. Error Code - 34\"", Do("answer OK", "tap Delete", "answer Yes, Delete"));
        Assert.Contains("label \"1003\"", Do("answer OK"));
    }

    [Fact]
    public void ImportingATemplateTwiceFails()
    {
        Workflows();
        var preview = Do("tap Add Workflow", "tap Leave Management");
        Assert.Contains("image \"https://s3.amazonaws.com/assets.templates.example/TemplateImages/LeaveManagement_FL1.jpg\"\n"
            + "image \"https://s3.amazonaws.com/assets.templates.example/TemplateImages/LeaveManagement_FI1.jpg\"", preview);
        Do("tap Use this Workflow");
        // Cancelling the prompt after the first import stays on the template preview.
        Assert.Contains("== (ViewTemplate) ==", Do("answer Cancel"));
        Assert.Contains("alert \"Welbevik\" \"Unable to install the app. Please try again later.\"", Do("tap Use this Workflow"));
        // Counting the pieces after the first split shows the backend holds exactly one Leave
        // Management entry after both attempts.
        Assert.Single(Post("getallworkflowlookuplist").Split("Disp_Name\\\":\\\"Leave Management").Skip(1));
    }
}
