/*
 * Holds the settings of one conditional operation as a plain mutable bag of properties. It covers
 * an output field with its data and field types, one comparison of field, operator and value, a
 * conjunction, and bracket strings. No code here combines them.
 */
namespace ZalriTix.Models
{
    public class ConditionalOperationParams
    {
        /// <summary>
        /// Every string starts as "" and FromCntl starts as a fresh object, so a new instance has
        /// no null members until a caller assigns one.
        /// </summary>
        public ConditionalOperationParams()
        {
            FromCntl = new object();
            StrOutputFieldName = "";
            StrOutputDataType = "";
            StrOutputFieldType = "";
            StrField = "";
            StrField_Type = "";
            StrOperator = "";
            StrValue = "";
            StrConjuction = "";
            StrFieldDatatype = "";
            StrOpenBrackets = "";
            StrCloseBrackets = "";
        }
        public object FromCntl { get; set; }
        public string StrOutputFieldName { get; set; }
        public string StrOutputDataType { get; set; }
        public string StrOutputFieldType { get; set; }
        public string StrField { get; set; }
        public string StrField_Type { get; set; }
        public string StrOperator { get; set; }
        public string StrValue { get; set; }
        public string StrConjuction { get; set; }
        public string StrFieldDatatype { get; set; }
        public string StrOpenBrackets { get; set; }
        public string StrCloseBrackets { get; set; }
    }
}
