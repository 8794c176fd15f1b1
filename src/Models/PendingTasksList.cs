/*
 * Describes pending task rows and the wrapper they arrive in. PendingTasksList is one row whose
 * values are all strings, and JSONArray holds a list of those rows under PendingTasks, so a
 * payload with that key binds in one step.
 */
using System.Collections.Generic;

namespace ZalriTix.Models
{
    public class PendingTasksList
    {
        public string Temp_ID
        {
            get;
            set;
        }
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
        public string Dashboard_Field
        {
            get;
            set;
        }
        public string Dashboard_Value
        {
            get;
            set;
        }
        public string GROUP_ID
        {
            get;
            set;
        }
        public string Group_Name
        {
            get;
            set;
        }
        public string Record_ID
        {
            get;
            set;
        }
        public string Link_ID
        {
            get;
            set;
        }
        /// <summary>
        /// Time and Time_Stamp are raw strings, so no date parsing or ordering happens here.
        /// </summary>
        public string Time
        {
            get;
            set;
        }
        public string Time_Stamp
        {
            get;
            set;
        }
    }
    public class JSONArray
    {
        /// <summary>
        /// Declared as IList, so a deserializer chooses the concrete list type. It stays null when
        /// the key is absent.
        /// </summary>
        public IList<PendingTasksList> PendingTasks { get; set; }
    }
}
