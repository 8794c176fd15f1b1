/*
 * Asynchronous operations keyed by username and client identifier: pending tasks, trial and
 * password status, QR-based lookup, record access checks, and clearing user details per device.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZalriTix.Models;

namespace ZalriTix
{
    public interface IPendingTaskService
    {
        Task<List<PendingTasksList>> GetPendingTask(string strUsername, string strClientID);
        Task<bool> ClearUserDetailsInDB(string strUsername, string strClientID, string strDeviceID);

        Task<string> GetTrialStatus(string strUsername, string strClient);
        Task<string> GetDetailsByQRID(string strUsername, string strClientID, string strID);

        /// <summary>
        /// Result is typed as a plain object, so callers must cast or inspect it themselves.
        /// </summary>
        Task<object> CheckRecordAccess(string strUsername, string strClient, string strRecID, string strGroupID, string strDeptID);

        Task<LoggedInUserDetails> GetUserPwdStatus(string strPwd, string strUsername, string strClient);
    }
}
