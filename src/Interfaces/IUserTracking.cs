/*
 * Records a named event with a description for a user and client.
 */
using System.Threading.Tasks;

namespace ZalriTix.Interfaces
{
    public interface IUserTracking
    {
        Task Track(string strUserName, string strClient, string strEventName, string strDesc);
    }
}
