/*
 * Wraps a single User_Name string, one per row in a report's user list.
 */
namespace ZalriTix.Models
{
    public class ReportUsersList
    {
        public string User_Name
        {
            get;
            set;
        }
    }
}
