/*
 * Describes one filterable report field: the field key, its display label, its data and field
 * types, and Valid_Values as a single string whose format is set by whoever fills it.
 */
namespace ZalriTix.Models
{
    public class RptSearchFields
    {
        public string Filter_Field {
            get;
            set;
        }
        public string Display_Name {
            get;
            set;
        }
        public string Data_Type {
            get;
            set;
        }
        public string Field_Type {
            get;
            set;
        }
        public string Valid_Values {
            get;
            set;
        }
    }
}
