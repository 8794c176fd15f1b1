/*
 * Describes a user row for a list screen. Most members mirror stored user fields as strings,
 * including Is_Active and Created_TIMESTAMP, so flags and dates need parsing before use. The last
 * three members are view state: two visibility switches and a text color, which keep their
 * defaults until code sets them.
 */
using System.ComponentModel.DataAnnotations;

namespace ZalriTix.Models
{
    public class UsersListModel
    {
        public string Emp_ID {
            get;
            set;
        }
        public string User_Name {
            get;
            set;
        }
        public string Supervisor {
            get;
            set;
        }
        public string Photo {
            get;
            set;
        }
        public string Level{
            get;
            set;
                }
        public string Roles{
            get;
            set;
                }
        public string Email_ID{
            get;
            set;
                }
        public string User_Full_Name {
            get;
            set;
        }
        public string Is_Active{
            get;
            set;
                }
        public string Password {
            get;
            set;
        }
        public string Department {
            get;
            set;
        }
        public string Created_TIMESTAMP {
            get;
            set;
        }
        /// <summary>
        /// The two visibility flags are independent. Nothing here stops both being true or both
        /// false, so whoever sets them decides which of picture or icon is shown.
        /// </summary>
        public bool IsUserPicVisible { get; set; }
        public bool IsUserIconVisible { get; set; }
        public Xamarin.Forms.Color ActiveStatusTextColor { get; set; }
    }
}
