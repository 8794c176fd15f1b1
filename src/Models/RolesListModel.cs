/*
 * Describes a role row with its ID, its name, and counts of users and departments. Both counts are
 * strings and must be parsed before any arithmetic or numeric sorting.
 */
namespace ZalriTix.Models
{
    public class RolesListModel
    {
        public string ID {
            get;
            set;
        }
        public string Roles {
            get;
            set;
        }
        public string User_Count{
            get;
            set;
                }
        public string Dept_Count{
            get;
            set;
                }
    }
}
