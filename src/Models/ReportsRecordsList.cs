/*
 * Defines two row shapes for report data. ReportRecordsList carries a department's identity, name,
 * description, display name and notification text. Its Is_Active and Disp_Order are strings, so a
 * flag check or numeric sort must parse them first. ReportRecordsIDList carries only an ID.
 */
namespace ZalriTix.Models
{
    public class ReportRecordsList
    {
        public string Dept_ID
        {
            get;
            set;
        }
        public string Dept_Name
        {
            get;
            set;
        }
        public string Dept_Description
        {
            get;
            set;
        }
        public string Is_Active
        {
            get;
            set;
        }
        public string Disp_Order
        {
            get;
            set;
        }
        public string Disp_Name
        {
            get;
            set;
        }
        public string Notification
        {
            get;
            set;
        }
    }
    public class ReportRecordsIDList
    {
        public string ID
        {
            get;
            set;
        }
    }
}
