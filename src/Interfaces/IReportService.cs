/*
 * Async contract for reports, every call scoped by client and username. Report lists, search
 * fields and report bodies come back as strings, while workflows, and the records and users under
 * a workflow, come back as typed lists. Search-based reports take a report ID plus a field,
 * operator and value filter with a date format; workflow reports take a workflow, start and end
 * dates as strings, and a share flag.
 */
using ZalriTix.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZalriTix.Interfaces
{
    public interface IReportService
    {
        Task<string> GetReportList(string strClient, string strUsername);
        Task<string> GetSearchField(string strClient, string strUsername, string strReportID);
        Task<string> GetTableReport(string strClient, string strUsername, string strReportID, string strField, string strOperator, string strValue, string strDateFormat);
        /// <summary>
        /// Takes the same filter as GetTableReport plus a report name, and returns a URL string
        /// instead of the table.
        /// </summary>
        Task<string> GetExcelFileURLForDownload(string strClient, string strUsername, string strReportID, string strField, string strOperator, string strValue, string strRptName, string strDateFormat);
        Task<List<ReportRecordsList>> GetWorklowsList(string strClient, string strUsername);
        Task<List<ReportRecordsIDList>> GetRecordsByWorkflow(string strClient, string strUsername, string strWorkflow);
        Task<List<ReportUsersList>> GetUsersByWorkflow(string strClient, string strUsername, string strWorkflow);
        Task<string> GetApproverPerformanceReport(string strClient, string strUsername, string strWorkflow, string strStartDate, string strEndDate, string strShareFlag);
        Task<string> GetCurrentStatusReport(string strClient, string strUsername, string strWorkflow, string strStartDate, string strEndDate, string strShareFlag);
        Task<string> GetCompletedRequestReport(string strClient, string strUsername, string strWorkflow, string strStartDate, string strEndDate, string strShareFlag);
        Task<string> GetWorkflowPerformanceReport(string strClient, string strUsername, string strWorkflow, string strStartDate, string strEndDate, string strShareFlag);
        /// <summary>
        /// Selects by a single record ID instead of a date range.
        /// </summary>
        Task<string> GetAuditTrialReport(string strClient, string strUsername, string strWorkflow, string strRecID, string strShareFlag);
        /// <summary>
        /// Has the same shape as the other dated workflow reports, plus one extra pending-user
        /// argument.
        /// </summary>
        Task<string> GetPendingRequestReport(string strClient, string strUsername, string strWorkflow, string strStartDate, string strEndDate, string strShareFlag, string strPendingUser);
    }
}
