/*
 * Async contract for user and role administration, scoped by the calling username and client ID.
 * Most calls return untyped objects, while the two role lists come back typed; yes/no choices and
 * role sets are passed as strings.
 */
using ZalriTix.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZalriTix.Interfaces
{
    public interface IUserDetails
    {
        Task<Object> GetAllUsersList(string strUsername, string strClientID);
        Task<List<UserRolesListModel>> GetAllRolesList(string strUsername, string strClientID);
        /// <summary>
        /// The welcome-mail and status choices, and the roles, are all passed as strings rather
        /// than typed values.
        /// </summary>
        Task<Object> SaveUserDetails(string strUsername, string strClientID, string strUserFullName, string strUserEmail, string strLoginID, string strPwd, string strSendWelcomeMail, string strStatus, string strRoles, string strUserType);
        Task<Object> UpdateUserDetails(string strUsername, string strClientID, string strUserFullName, string strUserEmail, string strLoginID, string strRoles);
        Task<Object> ActivateUser(string strUsername, string strClientID, string strLoginID, string strIsActive, string strRoles);
        Task<Object> ResetUserPwd(string strUsername, string strClientID, string strLoginID, string strPwd, string strNotifyUser);
        /// <summary>
        /// The only member not scoped by username and client; it takes just an auth token.
        /// </summary>
        Task<Object> ListAllGoogleUsers(string AuthToken);
        Task<List<RolesListModel>> GetRolesList(string strUsername, string strClientID);
        Task<Object> AddRole(string strUsername, string strClientID, string strRole);
        Task<Object> DeleteRole(string strUsername, string strClientID, string strRoleID, string strRoleName);

    }
}
