/*
 * Async contract for dashboard data, each call scoped by username and client ID: pending tasks, a
 * workflow lookup list, star performers, a top-performer percentage returned as text, and clearing
 * stored user details, which reports success as a bool.
 */
using ZalriTix.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZalriTix.Interfaces
{
    public interface IDashboard
    {
        Task<List<PendingTasksList>> GetPendingTask(string strUsername, string strClientID);
        Task<bool> ClearUserDetailsInDB(string strUsername, string strClientID, string strDeviceID);
        Task<List<WFList>> GetWorkflowlokkupList(string strUsername, string strClientID);
        Task<List<StarPerformers>> GetStarPerformersList(string strUsername, string strClientID);
        Task<string> GetTopPerformerPercentage(string strUsername, string strClientID);
    }
}
