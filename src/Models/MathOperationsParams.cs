/*
 * Carries the inputs of one calculation step. These are an output field, a source field with its
 * operator and type, optional substring and from/to lists, a set of condition arrays with
 * conjunctions, a trigger index and brackets. The class has no behavior of its own and only fixes
 * the starting values.
 */
using Rg.Plugins.Popup.Animations.Base;
using System;

namespace ZalriTix.Models
{
    public class MathOperationsParams
    {
        /// <summary>
        /// Scalar strings start as "", but every array starts as null. Readers must null-check the
        /// lists and condition arrays before indexing them, unlike the strings.
        /// </summary>
        public MathOperationsParams()
        {
            FromCntl = new Object();
            StrSectionType = "";
            StrOutputFieldName = "";
            StrOutputDatatype = "";
            StrOutputFieldType = "";
            StrField = "";
            StrField_Type = "";
            StrOperator = "";
            StrType = "";
            StrFieldDataType = "";
            StrSubstringList = null;
            StrFromList = null;
            StrToList = null;
            StrCField = null;
            StrCOperator = null;
            StrCValue = null;
            StrCDataType = null;
            StrCFieldType = null;
            StrCConjunction = null;
            StrTriggerIndex = "";
            StrOpenBrackets = "";
            StrCloseBrackets = "";
        }

        public Object FromCntl { get; set; }
        public string StrSectionType { get; set; }
        public string StrOutputFieldName { get; set; }
        public string StrOutputDatatype { get; set; }
        public string StrOutputFieldType { get; set; }
        public string StrField { get; set; }
        public string StrField_Type { get; set; }
        public string StrOperator { get; set; }
        public string StrType { get; set; }
        public string StrFieldDataType { get; set; }
        public string[] StrSubstringList { get; set; }
        public string[] StrFromList { get; set; }
        public string[] StrToList { get; set; }
        /// <summary>
        /// The StrC* arrays are separate properties. Nothing here keeps their lengths in step, so
        /// any index-by-index pairing of field, operator, value, type and conjunction is left to
        /// callers.
        /// </summary>
        public string[] StrCField { get; set; }
        public string[] StrCOperator { get; set; }
        public string[] StrCValue { get; set; }
        public string[] StrCDataType { get; set; }
        public string[] StrCFieldType { get; set; }
        public string[] StrCConjunction { get; set; }
        /// <summary>
        /// StrTriggerIndex is a string, not a number, so any parsing into an index happens outside
        /// this class.
        /// </summary>
        public string StrTriggerIndex { get; set; }
        public string StrOpenBrackets { get; set; }
        public string StrCloseBrackets { get; set; }
    }
}
