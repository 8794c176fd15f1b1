/*
 * Pairs a role's ID with its Roles text, both kept as strings.
 */
using System.ComponentModel.DataAnnotations;

namespace ZalriTix.Models
{
    public class UserRolesListModel
    {
        public string ID
        {
            get;
            set;
        }
        public string Roles
        {
            get;
            set;
        }
    }
}
