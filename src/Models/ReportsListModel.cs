/*
 * Describes one report entry: its ID, owning department, display name, workflow, description,
 * report text, type and client identifier. All of them are strings with no defaults, so any member
 * a source omits stays null.
 */
namespace ZalriTix.Models
{
    public class ReportsListModel
    {
        public string ID {
            get;
            set;
        }
        public string Dept_ID {
            get;
            set;
        }
        public string Disp_Name {
            get;
            set;
        }
        public string Work_Flow {
            get;
            set;
        }
        public string Description {
            get;
            set;
        }
        public string Report {
            get;
            set;
        }
        public string Report_Type {
            get;
            set;
        }
        public string Client_ID {
            get;
            set;
        }
    }
}
