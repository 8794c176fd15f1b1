/*
 * Async contract for Microsoft Office access: a token fetched silently for a scheme, and
 * token-taking calls for user data, drive files, uploads and Office 365 users, all returning
 * untyped objects.
 */
using System.IO;
using System.Threading.Tasks;

namespace ZalriTix.Interfaces
{
    public interface IMSOfficeAuth
    {
        Task<string> GetTokenSilent(string scheme);

        Task<object> GetMSUserData(string strToken);

        Task<object> InsertFileToOneDrive(string strFileName, Stream content, string strAccToken);

        Task<object> GetDriveFiles(string strToken);

        Task<object> GetAllOffice365Users(string strAccToken);
    }
}
