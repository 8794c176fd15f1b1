/*
 * Holds a record's Status together with the department, group, record and template identifiers
 * that locate it, all as strings with no validation.
 */
namespace ZalriTix.Models
{
    public class RecordStatus
    {
        public string Status
        {
            get;
            set;
        }
        public string Dept_ID
        {
            get;
            set;
        }
        public string Group_ID
        {
            get;
            set;
        }
        public string Record_ID
        {
            get;
            set;
        }
        public string Temp_ID
        {
            get;
            set;
        }
    }
}
