/*
 * Async contract for records kept in groups: listing groups and their records, loading field
 * layouts and record details, saving, updating, cloning, deleting and exporting records, resolving
 * lookup values, handling attachments and comments, and checking inventory. Most calls carry
 * client and username, many return untyped objects, and yes/no choices are passed as strings.
 */
using ZalriTix.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZalriTix.Services
{
    public interface IWelbevikService
    {

        /// <summary>
        /// Has the same signature as IDashboard.GetWorkflowlokkupList.
        /// </summary>
        Task<List<WFList>> GetWorkflowlokkupList(string strUsername, string strClientID);

        Task<Object> GetGroupList(string strUsername, string strDeptID, string strLevel, string strClientID);
        Task<Object> GetGroupRecordsList(string strUsername, string strClientID, string strSearch, string strGrpID);
        Task<Object> GetFieldDetails(string strClient, string strUsername, string strGroupID, string strIsAdd, string strPublic, string strTimeZoneName, string strDeptID);
        /// <summary>
        /// Takes both a single record ID and an ID list string, plus a time zone and date format.
        /// </summary>
        Task<Object> GetRecordDetails(string strClient, string strUsername, string strGroupID, string strRecID, string strIDList, string strTimeZoneName, string strDateFormat);
        Task<List<AttachmentFields>> GetFileVersions(string strRecID, string strGroupID, string strFileName, string strUsername, string strClient);
        Task<List<CommentFields>> InsertComment(string strRecID, string strGroupID, string strComment, string strUsername);
        Task<string> CheckUnique(string strClientID, string strRecID, string strGroupID, string strUniqueValue, string strUniqueField, string strPublic, string strUsername);
        /// <summary>
        /// Sends the FieldValues with group, draft and public flags; it takes no record ID, unlike
        /// UpdateRecord.
        /// </summary>
        Task<Object> SaveRecord(FieldValues fval, string strClientID, string strUserName, string strGroupID, string strPublic, string strIsDraft, string strTimeZoneName, string strDateFormat, string strDeptID, string strGroupName);
        /// <summary>
        /// Adds a record ID and an open time to the arguments SaveRecord takes.
        /// </summary>
        Task<Object> UpdateRecord(FieldValues fValues, string strClientID, string strUserName, string strGroupID, string strPublic, string strIsDraft, string strRecID, string strOpenTime, string strTimeZoneName, string strDateFormat, string strDeptID, string strGroupName);
        /// <summary>
        /// Shares its parameter list with the two lookup calls below, which differ only by name
        /// here.
        /// </summary>
        Task<Object> GetLookUpValues(string strValue, string strGroupID, string strFieldName, string strClient, string strUserName);
        Task<Object> GetLookUpMultiLineValues(string strValue, string strGroupID, string strFieldName, string strClient, string strUserName);
        Task<Object> GetAllLookUpValues(string strValue, string strGroupID, string strFieldName, string strClient, string strUserName);

        Task<Object> DeleteFile(string strFileID, string strFileName, string strFileFlag, string strUserName, string strClient);
        /// <summary>
        /// Returns a string and, unlike the other file calls, takes no client.
        /// </summary>
        Task<string> DownloadFile(string strFileID, string strFileName, string strFilePath, string strUserName);
        Task<Object> GetEmployeeNo(string strClientID, string strUserName);
        /// <summary>
        /// Carries an encryption key and Office and Google flags alongside the file name and path.
        /// </summary>
        Task<Object> GetUploadedFiles(string strRecID, string strGroupID, string strFileName, string strFilePath, string strEncKey, string strUsername, string strIsOffice, string strClient, string strIsGoogle);

        Task<Object> ValidateInventoryBalance(string strRecID, string strCategory, string strProduct_Type, string strProduct_Name, string strProduct_Code, string strQuantity, string strLocation, string strUsername, string strClient);
        Task<List<InventoryListModel>> GetInventoryList(string strRecID, string strLocation, string strUsername, string strClient);

        Task<Object> DeleteRecord(string strRecID, string strGroupID, string strClient, string strUserName);
        Task<Object> CloneRecord(string strRecID, string strGroupID, string strClient, string strUserName, string strTimeZoneName, string strDateFormat);
        /// <summary>
        /// Checks uniqueness by field and value plus an OTM number, returning an object instead of
        /// the string CheckUnique returns.
        /// </summary>
        Task<Object> CheckUniqueOTM(string strRecID, string strGroupID, string strOTMNo, string strUniqueField, string strUniqueFieldValue, string strClient, string strUserName);
        Task<Object> GetFieldVersion(string strClient, string strUsername, string strGroupID, string strIsAdd, string strPublic, string strFieldVersion);
        Task<Object> RecordPDFExport(string strRecID, string strGroupID, string strDeptName, string strPrintFlag, string strClient, string strUserName, string strTimezoneName, string strDateFormat, string strLogo);
        /// <summary>
        /// The only call here that takes neither client nor username; it passes API details, an
        /// input value and a URL.
        /// </summary>
        Task<Object> ExternalAPI(WebAPIFields API_Details, string strInputValue, string url);
    }
}
