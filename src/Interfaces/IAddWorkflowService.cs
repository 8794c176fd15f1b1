/*
 * Async contract to list a user's workflow templates and install one, by name, for a client.
 */
using ZalriTix.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZalriTix.Interfaces
{
    public interface IAddWorkflowService
    {
        Task<List<WorkflowTemplatesModel>> GetWFTemplates(string strUsername);
        Task<string> InstallWorkflow(string strClient, string strUsername, string strWorkflowName);
    }
}
