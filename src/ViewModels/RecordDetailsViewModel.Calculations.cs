/*
 * Computes derived values on a record form: arithmetic formulas, date arithmetic, time differences
 * and table footer totals. Each calculation splits the comma-separated descriptors in
 * MathOperationsParams into parallel arrays of operand names, constant flags, control types, data
 * types and operators. It reads operand values from controls found in the section collection or in
 * a table row (OTM), evaluates them and writes the result into the output control. An optional
 * condition checked by ConditionMathCalculation gates the write; when it fails, the output is
 * cleared only if the same trigger index last wrote it. MathOperations re-enters itself per table
 * row and refreshes table footers through FooterCalculationOnTable.
 */
using ZalriTix.CustomControls;
using ZalriTix.Helpers;
using ZalriTix.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NCalc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZalriTix.Views;
using Microsoft.CSharp.RuntimeBinder;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Evaluates an arithmetic formula with NCalc and writes it to the output text field, then
        /// calls TriggerControlChangeEvent so dependent rules run. The handling depends on where
        /// the trigger and output live. A section trigger with a table output re-runs this method
        /// once per table row. A table trigger with a section output folds one operand across all
        /// rows. Any other pair computes a single row or section value. IsBusy is set for the
        /// duration and cleared on every exit, including the exception path.
        /// </summary>
        public async System.Threading.Tasks.Task MathOperations(MathOperationsParams param)
        {
            try
            {
                IsBusy = true;
                int FromTableRowIndex = 0;
                // StrOperator holds one operator per gap between operands, so for n operands index
                // i joins operand i to operand i+1.
                string[] splitDisplayControls = param.StrOperator.Split(',');
                string[] Control_Type = param.StrField_Type.Split(',');
                string[] Control = param.StrField.Split(',');
                string[] DataType = param.StrFieldDataType.Split(',');
                // Receives one value string per operand, in the same order as Control, and is
                // later joined into the expression text.
                string[] ArrayValue = new string[Control.Length];
                // A flag of "1" marks the operand as a literal constant whose text sits in
                // Control; any other flag means Control holds a field name to look up.
                string[] FieldType = param.StrType.Split(',');
                string[] ConditionalOpenBracket = param.StrOpenBrackets.Split(',');
                string[] ConditionalCloseBracket = param.StrCloseBrackets.Split(',');
                string FromCntl = param.FromCntl.GetType().GetRuntimeProperty("FieldName").GetValue(param.FromCntl).ToString();
                bool Iscondition = true;
                bool ValueIsAvailable = true;

                /// <summary>
                /// Get Output Field Table Index.
                /// If the value == -1, (It is available in Section. Else It is Not Available in Section).
                /// </summary>
                int OutputFieldTableIndex = commfns.GetTableIndexFromFieldName(param.StrOutputFieldName);
                // Stays null unless the direct calculation branch evaluates an expression.
                string strResult = null;
                if (param.FromCntl != null)
                {
                    /// <summary>
                    /// Get Trigger Field Table Index.
                    /// If the value == -1, (It is Avalable in Section. Else It is Not Available in Section).
                    /// </summary>
                    string TriggerControl = param.FromCntl.GetType().GetRuntimeProperty("FieldName").GetValue(param.FromCntl).ToString();
                    // A table index of -1 means the trigger field is a section field, matching the
                    // convention used for the output field above.
                    int TriggerFieldTableIndex = commfns.GetTableIndexFromFieldName(TriggerControl);

                    // Trigger in a section but output in a table: the result must be computed per
                    // row, so the method fans out to each row holding a table operand.
                    if (TriggerFieldTableIndex == -1 && OutputFieldTableIndex != -1)
                    {
                        for (int i = 0; i < Control.Length; i++)
                        {
                            // Constants are skipped because only a field operand can name a table
                            // to iterate.
                            if (FieldType[i].ToString() != "1")
                            {
                                int TableIndex = commfns.GetTableIndexFromFieldName(Control[i]);
                                if (TableIndex != -1)
                                {
                                    // Gets that field's control from every row of its table, so
                                    // each row gets its own recalculation.
                                    List<object> controls = cflowfns.FindAllElementByFieldInOTM(Control[i], TableIndex, AllTblControls, AllSectionControls);
                                    for (int FromCntlIndex = 0; FromCntlIndex < controls.Count; FromCntlIndex++)
                                    {
                                        // The recursive call sees a table trigger and a table
                                        // output, so it takes the final else branch and uses this
                                        // control's row. The shared param object keeps the last
                                        // row's control after the loop.
                                        param.FromCntl = controls[FromCntlIndex];
                                        await MathOperations(param);
                                    }
                                    // Returns after the first table operand, so only that table's
                                    // rows drive the fan-out even if several operands are table
                                    // fields.
                                    IsBusy = false;
                                    return;
                                }
                            }
                        }
                    }
                    else if (TriggerFieldTableIndex != -1 && OutputFieldTableIndex == -1)
                    {
                        // Trigger in a table and output in a section: only the first operand field
                        // is used, and its values across all rows are combined into one result. A
                        // section field yields a single control.
                        int TableIndex1 = commfns.GetTableIndexFromFieldName(Control[0]);
                        List<object> controls = new List<object>();
                        string result = null;
                        if (TableIndex1 != -1)
                        {
                            controls = cflowfns.FindAllElementByFieldInOTM(Control[0], TableIndex1, AllTblControls, AllSectionControls);
                        }
                        else
                        {
                            controls.Add(cflowfns.FindElementByField(Control[0], AllSectionControls));
                        }
                        // Grows by one slot for each row that passes the condition, so rows that
                        // fail the condition add nothing to the expression.
                        string[] DestinationAmount = new string[0];
                        for (int i = 0; i < controls.Count; i++)
                        {
                            bool mathConditionCalc1 = true;
                            // The per-row condition check runs only when condition fields were
                            // supplied; without them every row counts.
                            if (string.Join("~", param.StrCField).Length > 0)
                            {
                                mathConditionCalc1 = ConditionMathCalculation(controls[i], param.StrOutputFieldName, param.StrCField, param.StrCFieldType, param.StrCOperator, param.StrCValue, param.StrCConjunction, param.StrCDataType, ConditionalOpenBracket, ConditionalCloseBracket);
                            }
                            if (mathConditionCalc1)
                            {
                                // Reserves the slot first so that each case below writes to the
                                // last position.
                                Array.Resize(ref DestinationAmount, DestinationAmount.Length + 1);
                                switch (Control_Type[0].ToString())
                                {
                                    case "Hidden":
                                    case "TextBox":
                                        // A date-typed text field cannot be summed, so it
                                        // contributes "0.00" instead of its text.
                                        if (!(DataType[0].ToString().ToLower() == "date"))
                                        {
                                            ExtendedMaterialTextField currentControl = (ExtendedMaterialTextField)controls[i];
                                            DestinationAmount[DestinationAmount.Length - 1] = commfns.ReplaceComma(currentControl.Text).ToString();
                                        }
                                        else
                                        {
                                            DestinationAmount[DestinationAmount.Length - 1] = "0.00";
                                        }
                                        break;
                                    case "DropDownList":
                                        ExtendedPicker Picker = (ExtendedPicker)controls[i];
                                        string PickerStr = "";
                                        if (Picker.SelectedIndex >= 0)
                                        {
                                            PickerStr = Picker.Items[Picker.SelectedIndex];
                                        }
                                        // A picker item containing '/' is treated as non-numeric
                                        // and contributes "0.00". An item without '/', or no
                                        // selection (an empty string), passes through
                                        // ReplaceComma.
                                        bool IskeyPicker = PickerStr.ToString().Split('/').Length == 1 ? true : false;
                                        DestinationAmount[DestinationAmount.Length - 1] = IskeyPicker ? commfns.ReplaceComma(PickerStr).ToString() : "0.00";
                                        break;
                                    case "URL":
                                        ExtendedEditor editor = (ExtendedEditor)controls[i];
                                        DestinationAmount[DestinationAmount.Length - 1] = commfns.ReplaceComma(editor.Text).ToString();
                                        break;
                                }
                            }
                        }
                        // Joins the row values with the operators in order. For example, rows 10,
                        // 20 and 5 with operators "+,+" give "(10)+(20)+(5)", which evaluates to
                        // 35.
                        string finalAmt = "";

                        for (int i = 0; i < DestinationAmount.Length; i++)
                        {
                            if (DestinationAmount[i].ToString().Length > 0)
                            {
                                // Wrapping each value in parentheses keeps a negative or compound
                                // value from merging with the adjacent operator. Empty values
                                // become "(0)" so the expression stays well formed.
                                finalAmt += "(" + DestinationAmount[i].ToString().ToLower().Trim() + ")";
                            }
                            else
                            {
                                finalAmt += "(0)";
                            }
                            if (i != DestinationAmount.Length - 1)
                            {
                                // Operators are stored encoded and are passed through
                                // commfns.HTMLDecode before being placed in the expression text.
                                finalAmt += commfns.HTMLDecode(splitDisplayControls[i]);
                            }
                        }
                        // NCalc parses and evaluates the assembled text.
                        Expression expn = new Expression(finalAmt);
                        result = expn.Evaluate().ToString();
                        // The evaluated value is converted with the current culture, so a decimal
                        // comma is replaced with a dot before formatting.
                        result = result.Replace(',', '.');

                        if (result != null)
                        {
                            ExtendedMaterialTextField OutPut = new ExtendedMaterialTextField() { Style = TxtStyle };
                            // In this branch the output is a section field, so it is looked up in
                            // AllSectionControls by name.
                            if (OutputFieldTableIndex == -1)
                            {
                                OutPut = (ExtendedMaterialTextField)cflowfns.FindElementByField(param.StrOutputFieldName, AllSectionControls);
                            }
                            else
                            {
                                int OutputTableIndex = commfns.GetTableIndexFromFieldName(param.StrOutputFieldName);
                                OutPut = (ExtendedMaterialTextField)cflowfns.FindElementByFieldInOTM(param.StrOutputFieldName, OutputTableIndex, FromTableRowIndex, AllTblControls, AllSectionControls);
                            }
                            // ConvertToDecimalPoint formats the result for the output data type
                            // and rounding setting. Recording the trigger index marks this rule as
                            // the last writer of the field.
                            OutPut.Text = commfns.ConvertToDecimalPoint(param.StrOutputDatatype, result.ToString(), OutPut.IsRoundoff);
                            OutPut.ValueChangeTriggeredIndex = param.StrTriggerIndex;
                            TriggerControlChangeEvent(OutPut);
                        }
                        else
                        {
                            ExtendedMaterialTextField OutputField = new ExtendedMaterialTextField() { Style = TxtStyle };
                            if (OutputFieldTableIndex == -1)
                            {
                                OutputField = (ExtendedMaterialTextField)cflowfns.FindElementByField(param.StrOutputFieldName, AllSectionControls);
                            }
                            else
                            {
                                int TableIndex = commfns.GetTableIndexFromFieldName(param.StrOutputFieldName);
                                FromTableRowIndex = cflowfns.FindRowIndexByControl(param.FromCntl, AllTblControls);
                                OutputField = (ExtendedMaterialTextField)cflowfns.FindElementByFieldInOTM(param.StrOutputFieldName, TableIndex, FromTableRowIndex, AllTblControls, AllSectionControls);
                            }
                            // Clears the output only if this same trigger index last wrote it, so
                            // a value set by a different rule is left in place.
                            if (OutputField.ValueChangeTriggeredIndex == param.StrTriggerIndex)
                            {
                                OutputField.Text = commfns.ConvertToDecimalPoint(param.StrOutputDatatype, "", OutputField.IsRoundoff);
                                TriggerControlChangeEvent(OutputField);
                            }


                        }

                    }
                    else
                    {
                        // Direct calculation: the condition is evaluated against the triggering
                        // control, and an empty condition list leaves Iscondition true.
                        if (string.Join("~", param.StrCField).Length > 0)
                        {
                            Iscondition = ConditionMathCalculation(param.FromCntl, param.StrOutputFieldName, param.StrCField, param.StrCFieldType, param.StrCOperator, param.StrCValue, param.StrCConjunction, param.StrCDataType, ConditionalOpenBracket, ConditionalCloseBracket);
                        }
                        if (Iscondition)
                        {
                            // Counts the constants seen so far. Control_Type and DataType list
                            // only field operands, so field operand i reads entry i - ConstCount.
                            int ConstCount = 0;
                            for (int i = 0; i < Control.Length; i++)
                            {
                                if (FieldType[i].ToString() == "1")
                                {
                                    // A constant's literal text is stored as its value, after
                                    // ReplaceComma.
                                    ArrayValue[i] = commfns.ReplaceComma(Control[i].ToString()).ToString();
                                    ConstCount++;
                                }
                                else
                                {
                                    int TableIndex = commfns.GetTableIndexFromFieldName(Control[i]);
                                    object control = new object();
                                    if (TableIndex != -1)
                                    {
                                        // For a table operand, the row is the one holding the
                                        // triggering control, so every operand comes from the same
                                        // row. FromTableRowIndex keeps the last such row and is
                                        // reused for the output lookup; it stays 0 if no operand
                                        // is a table field.
                                        FromTableRowIndex = cflowfns.FindRowIndexByControl(param.FromCntl, AllTblControls);
                                        control = cflowfns.FindElementByFieldInOTM(Control[i], TableIndex, FromTableRowIndex, AllTblControls, AllSectionControls);
                                    }
                                    else
                                    {
                                        control = cflowfns.FindElementByField(Control[i], AllSectionControls);
                                    }

                                    // Worked index shift: for StrField "Qty,2,Price", StrType
                                    // "0,1,0" and StrField_Type "TextBox,TextBox", Qty uses entry
                                    // 0, the constant raises ConstCount to 1, and Price (i=2) uses
                                    // entry 1.
                                    switch (Control_Type[i - ConstCount].ToString())
                                    {
                                        case "Hidden":
                                        case "TextBox":
                                            // A date operand sets ValueIsAvailable to false, which
                                            // stops the output from being written at all. The
                                            // aggregate branch instead substitutes zero.
                                            if (!(DataType[i - ConstCount].ToString().ToLower() == "date"))
                                            {
                                                ExtendedMaterialTextField Normalcontrol = (ExtendedMaterialTextField)control;
                                                ArrayValue[i] = commfns.ReplaceComma(Normalcontrol.Text).ToString();
                                            }
                                            else
                                            {
                                                ValueIsAvailable = false;
                                                ArrayValue[i] = "0.00";
                                            }
                                            break;

                                        case "DropDownList":
                                            ExtendedPicker Picker = (ExtendedPicker)control;
                                            string PickerStr = "";
                                            if (Picker.SelectedIndex >= 0)
                                            {
                                                PickerStr = Picker.Items[Picker.SelectedIndex];
                                            }
                                            // A picker value containing '/' is not a number, so it
                                            // also blocks the write through ValueIsAvailable.
                                            bool IskeyPicker = PickerStr.ToString().Split('/').Length == 1 ? true : false;
                                            if (IskeyPicker)
                                            {
                                                ArrayValue[i] = commfns.ReplaceComma(PickerStr).ToString();
                                            }
                                            else
                                            {
                                                ValueIsAvailable = false;
                                                ArrayValue[i] = "0.00";
                                            }
                                            break;

                                        case "URL":
                                            ExtendedEditor editor = (ExtendedEditor)control;
                                            ArrayValue[i] = commfns.ReplaceComma(editor.Text).ToString();
                                            break;
                                    }
                                }
                            }
                            // The output is computed and written only when every field operand
                            // held a usable numeric value.
                            if (ValueIsAvailable)
                            {
                                string final = "";

                                for (int i = 0; i < ArrayValue.Length; i++)
                                {
                                    // Builds the same parenthesised form as the aggregate branch.
                                    // For example, values 3 and 4.5 with operator "*" give
                                    // "(3)*(4.5)", which evaluates to 13.5.
                                    if (ArrayValue[i].ToString().Length > 0)
                                    {
                                        final += "(" + ArrayValue[i].ToString().ToLower().Trim() + ")";
                                    }
                                    else
                                    {
                                        final += "(0)";
                                    }
                                    if (i != ArrayValue.Length - 1)
                                    {
                                        // The last operand gets no trailing operator, so n
                                        // operands use operators 0 to n-2.
                                        final += commfns.HTMLDecode(splitDisplayControls[i]);
                                    }
                                }
                                Expression exp = new Expression(final);
                                strResult = exp.Evaluate().ToString();
                                strResult = strResult.Replace(',', '.');
                                ExtendedMaterialTextField OutPut = new ExtendedMaterialTextField() { Style = TxtStyle };
                                // A table output is resolved in the row found while reading
                                // operands.
                                if (OutputFieldTableIndex == -1)
                                {
                                    OutPut = (ExtendedMaterialTextField)cflowfns.FindElementByField(param.StrOutputFieldName, AllSectionControls);
                                }
                                else
                                {
                                    int TableIndex = commfns.GetTableIndexFromFieldName(param.StrOutputFieldName);
                                    OutPut = (ExtendedMaterialTextField)cflowfns.FindElementByFieldInOTM(param.StrOutputFieldName, TableIndex, FromTableRowIndex, AllTblControls, AllSectionControls);
                                }
                                OutPut.Text = commfns.ConvertToDecimalPoint(param.StrOutputDatatype, strResult.ToString(), OutPut.IsRoundoff);
                                OutPut.ValueChangeTriggeredIndex = param.StrTriggerIndex;
                                TriggerControlChangeEvent(OutPut);
                            }

                            // After a table output changes, its table's footer totals are
                            // recomputed. The table ID passed is the zero-based table index plus
                            // one.
                            if (OutputFieldTableIndex != -1)
                            {

                                FooterCalculationOnTable(param.StrOutputFieldName, OutputFieldTableIndex + 1, false);
                            }
                        }
                        else
                        {
                            // With the condition false, ValueIsAvailable is still true, so the
                            // clearing path below always runs. The output is cleared only if this
                            // trigger index last wrote it.
                            if (ValueIsAvailable)
                            {
                                ExtendedMaterialTextField OutputField = new ExtendedMaterialTextField() { Style = TxtStyle };
                                if (OutputFieldTableIndex == -1)
                                {
                                    OutputField = (ExtendedMaterialTextField)cflowfns.FindElementByField(param.StrOutputFieldName, AllSectionControls);
                                }
                                else
                                {
                                    int TableIndex = commfns.GetTableIndexFromFieldName(param.StrOutputFieldName);
                                    FromTableRowIndex = cflowfns.FindRowIndexByControl(param.FromCntl, AllTblControls);
                                    OutputField = (ExtendedMaterialTextField)cflowfns.FindElementByFieldInOTM(param.StrOutputFieldName, TableIndex, FromTableRowIndex, AllTblControls, AllSectionControls);
                                }
                                // Same last-writer check as above, so one rule's failed condition
                                // does not erase another rule's value.
                                if (OutputField.ValueChangeTriggeredIndex == param.StrTriggerIndex)
                                {
                                    OutputField.Text = commfns.ConvertToDecimalPoint(param.StrOutputDatatype, "", OutputField.IsRoundoff);
                                    TriggerControlChangeEvent(OutputField);
                                }
                            }
                        }
                    }

                }

                IsBusy = false;
            }
            catch (Exception ex)
            {
                // Any exception ends the calculation here with IsBusy cleared; nothing is
                // rethrown, so the output keeps whatever was last written.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Performs date arithmetic on the first two operands. Two date fields give their
        /// difference in days, or that day count applied to the first date when the output is a
        /// date. Otherwise the first date is shifted by the second operand as a whole number of
        /// days, forward when StrOperator starts with "+" and backward for any other character. The
        /// result is then written to a date picker or text field.
        /// </summary>
        public void DateCalculation(MathOperationsParams param)
        {
            try
            {
                IsBusy = true;
                int FromTableRowIndex = 0;
                string[] splitDisplayControls = param.StrOperator.Split(',');
                string[] Control_Type = param.StrField_Type.Split(',');
                string[] DataType = param.StrFieldDataType.Split(',');
                string[] Control = param.StrField.Split(',');
                string[] ArrayValue = new string[Control.Length];
                string[] FieldType = param.StrType.Split(',');
                string[] ConditionalOpenBracket = param.StrOpenBrackets.Split(',');
                string[] ConditionalCloseBracket = param.StrCloseBrackets.Split(',');
                int ConstCount = 0;
                bool Iscondition = true;
                string strResult = null;

                string FromCntl = param.FromCntl.GetType().GetRuntimeProperty("FieldName").GetValue(param.FromCntl).ToString();
                // The condition is evaluated before any operand is read; a false result leaves
                // strResult null, which leads to the clearing path.
                if (string.Join("~", param.StrCField).Length > 0)
                {
                    Iscondition = ConditionMathCalculation(param.FromCntl, param.StrOutputFieldName, param.StrCField, param.StrCFieldType, param.StrCOperator, param.StrCValue, param.StrCConjunction, param.StrCDataType, ConditionalOpenBracket, ConditionalCloseBracket);
                }
                if (Iscondition)
                {
                    for (int i = 0; i < Control.Length; i++)
                    {
                        // Constants and the ConstCount index shift work as in MathOperations.
                        if (FieldType[i].ToString() == "1")
                        {
                            ArrayValue[i] = commfns.ReplaceComma(Control[i].ToString()).ToString();
                            ConstCount++;
                        }
                        else
                        {
                            int TableIndex = commfns.GetTableIndexFromFieldName(Control[i]);
                            object control = new object();
                            if (TableIndex != -1)
                            {
                                FromTableRowIndex = cflowfns.FindRowIndexByControl(param.FromCntl, AllTblControls);
                                control = cflowfns.FindElementByFieldInOTM(Control[i], TableIndex, FromTableRowIndex, AllTblControls, AllSectionControls);
                            }
                            else
                            {
                                control = cflowfns.FindElementByField(Control[i], AllSectionControls);
                            }

                            // Data type and control type are read at the shifted index i -
                            // ConstCount.
                            string InputDataType = DataType[i - ConstCount].ToString();
                            string FieldUX = Control_Type[i - ConstCount].ToString();
                            switch (FieldUX)
                            {
                                case "Hidden":
                                case "TextBox":
                                    if (InputDataType.ToLower() == "date")
                                    {
                                        ExtendedDatePicker DateControl = (ExtendedDatePicker)control;
                                        DateTime? date = DateControl.NullableDate;

                                        // A null NullableDate converts to an empty string, so an
                                        // unset picker yields "0", which later blocks the
                                        // calculation.
                                        if (!string.IsNullOrEmpty(date.ToString()))
                                        {
                                            // Keeps only the part of the date string before the
                                            // first space, then reformats it with DateFormat and
                                            // replaces '-' with '/'.
                                            ArrayValue[i] = DateTime.Parse(DateControl.NullableDate.ToString().Split(' ')[0]).ToString(DateFormat).Replace('-', '/');
                                        }
                                        else
                                        {
                                            ArrayValue[i] = "0";
                                        }

                                    }
                                    else
                                    {
                                        ExtendedMaterialTextField NumericControl = (ExtendedMaterialTextField)control;
                                        if (!string.IsNullOrEmpty(NumericControl.Text))
                                        {
                                            ArrayValue[i] = commfns.ReplaceComma(NumericControl.Text).ToString();
                                        }
                                        else
                                        {
                                            ArrayValue[i] = "0.00";
                                        }
                                    }
                                    break;

                                case "URL":
                                    // A URL operand is always looked up among the section
                                    // controls, even when its name maps to a table.
                                    ExtendedEditor editor = (ExtendedEditor)cflowfns.FindElementByField(Control[i], AllSectionControls);
                                    ArrayValue[i] = editor.Text;
                                    break;

                                default:
                                    ArrayValue[i] = "";
                                    break;
                            }
                        }
                    }

                    // A calculation is made only when the first operand has a value; an empty or
                    // unset date ("0" or "") leaves strResult null.
                    if (ArrayValue.Length != 0 && ArrayValue[0].ToString() != "0" && ArrayValue[0].ToString() != "")
                    {
                        // Both leading operands are fields and the second value contains '/', so
                        // it is treated as a date, giving date-minus-date arithmetic.
                        if (FieldType[0] == "0" && FieldType[1] == "0" && ArrayValue[1].Split('/').Length > 1)
                        {
                            var firstDate = DateTime.ParseExact(ArrayValue[0], DateFormat, null);
                            var secondDate = DateTime.ParseExact(ArrayValue[1], DateFormat, null);

                            // The day count is first minus second. For example, a first date 10
                            // days after the second gives 10, and the reverse order gives -10.
                            var nDays = firstDate - secondDate;
                            double NumberofDates = nDays.TotalDays;
                            if (param.StrOutputDatatype.ToLower() != "date")
                            {
                                strResult = NumberofDates.ToString();
                            }
                            else
                            {
                                DateTime FinalDate = firstDate;
                                // Only the first character of StrOperator picks the direction; "+"
                                // adds and anything else subtracts.
                                char charValue = param.StrOperator[0];
                                if (charValue.ToString() == "+")
                                {
                                    FinalDate = firstDate.AddDays(NumberofDates);
                                }
                                else
                                {
                                    FinalDate = firstDate.Subtract(TimeSpan.FromDays(NumberofDates));
                                }

                                strResult = FinalDate.ToString(DateFormat);
                            }
                        }
                        else
                        {
                            // Date plus or minus days: the second operand must convert to an
                            // Int32, so a constant "7" with "+" moves the date 7 days later.
                            DateTime date = DateTime.ParseExact(ArrayValue[0], DateFormat, null);
                            DateTime FinalDate = date;
                            char charDay = param.StrOperator[0];
                            if (charDay.ToString() == "+")
                            {
                                FinalDate = date.AddDays(Convert.ToInt32(ArrayValue[1])); ;
                            }
                            else
                            {
                                FinalDate = date.Subtract(TimeSpan.FromDays(Convert.ToInt32(ArrayValue[1])));
                            }
                            strResult = FinalDate.ToString(DateFormat);
                        }
                    }
                }

                // The output is always located, even with no result, so that a stale value can be
                // cleared.
                int TableIndex1 = commfns.GetTableIndexFromFieldName(param.StrOutputFieldName);
                // The row comes from the triggering control; when the output is a section field
                // the row is not used.
                FromTableRowIndex = cflowfns.FindRowIndexByControl(param.FromCntl, AllTblControls);

                object Output = new object();
                if (TableIndex1 >= 0)
                {
                    Output = cflowfns.FindElementByFieldInOTM(param.StrOutputFieldName, TableIndex1, FromTableRowIndex, AllTblControls, AllSectionControls);
                }
                else
                {
                    Output = cflowfns.FindElementByField(param.StrOutputFieldName, AllSectionControls);
                }

                switch (param.StrOutputDatatype.ToLower())
                {
                    case "date":
                        ExtendedDatePicker DatePicker = (ExtendedDatePicker)Output;
                        // A null strResult means no calculation happened (a failed condition or a
                        // missing first date).
                        if (strResult != null)
                        {
                            if (strResult.Length > 0)
                            {
                                // Setting null before the parsed value makes the assignment a
                                // change from null, even when the new date equals the current one.
                                DatePicker.NullableDate = null;
                                DatePicker.NullableDate = DateTime.ParseExact(strResult.ToString(), DateFormat, null);
                            }
                            else
                            {
                                DatePicker.NullableDate = null;
                            }
                            DatePicker.ValueChangeTriggeredIndex = param.StrTriggerIndex;
                        }
                        else
                        {
                            // Without a result, the date is cleared only if this trigger index
                            // wrote it last.
                            if (DatePicker.ValueChangeTriggeredIndex == param.StrTriggerIndex)
                            {
                                DatePicker.NullableDate = null;
                            }
                        }
                        break;
                    default:
                        // Every output type other than "date" is treated as a text field and
                        // formatted by ConvertToDecimalPoint.
                        ExtendedMaterialTextField textbox = (ExtendedMaterialTextField)Output;
                        if (strResult != null)
                        {
                            textbox.Text = commfns.ConvertToDecimalPoint(param.StrOutputDatatype, strResult.ToString(), textbox.IsRoundoff);
                            textbox.ValueChangeTriggeredIndex = param.StrTriggerIndex;
                        }
                        else
                        {
                            if (textbox.ValueChangeTriggeredIndex == param.StrTriggerIndex)
                            {
                                textbox.Text = commfns.ConvertToDecimalPoint(param.StrOutputDatatype, "", textbox.IsRoundoff);
                            }

                        }

                        break;
                }

                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Computes the absolute difference between the first two operand times as "hours.minutes"
        /// and writes it to the output text field. As in the other calculations, this only happens
        /// when the condition holds, and otherwise the output is cleared if this trigger index last
        /// wrote it.
        /// </summary>
        public void TimeCalculation(MathOperationsParams param)
        {
            try
            {
                IsBusy = true;
                int FromTableRowIndex = 0;
                string[] Control_Type = param.StrField_Type.Split(',');
                string[] DataType = param.StrFieldDataType.Split(',');
                string[] Control = param.StrField.Split(',');
                string[] ArrayValue = new string[Control.Length];
                string[] ConditionalOpenBracket = param.StrOpenBrackets.Split(',');
                string[] ConditionalCloseBracket = param.StrCloseBrackets.Split(',');
                string[] FieldType = param.StrType.Split(',');
                int ConstCount = 0;
                bool Iscondition = true;
                string strResult = null;

                string FromCntl = param.FromCntl.GetType().GetRuntimeProperty("FieldName").GetValue(param.FromCntl).ToString();
                // Here the condition fields are joined with "," rather than "~", but only the
                // emptiness test matters.
                if (string.Join(",", param.StrCField).Length > 0)
                {
                    Iscondition = ConditionMathCalculation(param.FromCntl, param.StrOutputFieldName, param.StrCField, param.StrCFieldType, param.StrCOperator, param.StrCValue, param.StrCConjunction, param.StrCDataType, ConditionalOpenBracket, ConditionalCloseBracket);
                }

                if (Iscondition)
                {
                    for (int i = 0; i < Control.Length; i++)
                    {
                        // Constants and the ConstCount index shift work as in MathOperations.
                        if (FieldType[i].ToString() == "1")
                        {
                            ArrayValue[i] = commfns.ReplaceComma(Control[i].ToString()).ToString();
                            ConstCount++;
                        }
                        else
                        {
                            int TableIndex = commfns.GetTableIndexFromFieldName(Control[i]);
                            object control = new object();
                            if (TableIndex != -1)
                            {
                                FromTableRowIndex = cflowfns.FindRowIndexByControl(param.FromCntl, AllTblControls);
                                control = cflowfns.FindElementByFieldInOTM(Control[i], TableIndex, FromTableRowIndex, AllTblControls, AllSectionControls);
                            }
                            else
                            {
                                control = cflowfns.FindElementByField(Control[i], AllSectionControls);
                            }
                            string InputDataType = DataType[i - ConstCount].ToString();
                            string FieldUX = Control_Type[i - ConstCount].ToString();
                            // Only Hidden and TextBox operands give values; any other control type
                            // yields an empty string, which blocks the calculation.
                            if (FieldUX == "Hidden" || FieldUX == "TextBox")
                            {
                                if (InputDataType.ToLower() == "time")
                                {
                                    ExtendedTimePicker TimeControl = (ExtendedTimePicker)control;
                                    // An unset NullableTime converts to an empty string, leaving
                                    // the operand empty.
                                    if (!string.IsNullOrEmpty(TimeControl.NullableTime.ToString()))
                                    {
                                        ArrayValue[i] = TimeControl.NullableTime.ToString();
                                    }
                                    else
                                    {
                                        ArrayValue[i] = "";
                                    }

                                }
                                else
                                {
                                    ExtendedMaterialTextField NumericControl = (ExtendedMaterialTextField)control;
                                    if (!string.IsNullOrEmpty(NumericControl.Text))
                                    {
                                        ArrayValue[i] = commfns.ReplaceComma(NumericControl.Text).ToString();
                                    }
                                    else
                                    {
                                        ArrayValue[i] = "";
                                    }
                                }
                            }
                            else
                            {
                                ArrayValue[i] = "";
                            }
                        }
                    }

                    // Both of the first two operands must be non-empty; the check reads
                    // ArrayValue[1], so at least two operands are expected.
                    if (ArrayValue.Length != 0 && ArrayValue[0].Length > 0 && ArrayValue[1].Length > 0)
                    {
                        TimeSpan dt1 = TimeSpan.Parse(ArrayValue[0]);
                        TimeSpan dt2 = TimeSpan.Parse(ArrayValue[1]);

                        // Operands are parsed as TimeSpan values, so text such as "09:15" and
                        // "17:45" is expected.
                        var result = dt2 - dt1;
                        // Absolute hours and two-digit minutes are joined with a dot. "09:15" and
                        // "17:45" give "8.30" in either order, and the Hours component excludes
                        // any whole days.
                        strResult = Math.Abs(result.Hours).ToString() + "." + Math.Abs(result.Minutes).ToString("00");
                    }

                }

                // The output is located the same way as in DateCalculation, in the trigger's row
                // when it is a table field.
                int TableIndex1 = commfns.GetTableIndexFromFieldName(param.StrOutputFieldName);
                FromTableRowIndex = cflowfns.FindRowIndexByControl(param.FromCntl, AllTblControls);

                object Output = new object();
                if (TableIndex1 >= 0)
                {
                    Output = cflowfns.FindElementByFieldInOTM(param.StrOutputFieldName, TableIndex1, FromTableRowIndex, AllTblControls, AllSectionControls);
                }
                else
                {
                    Output = cflowfns.FindElementByField(param.StrOutputFieldName, AllSectionControls);
                }

                // Both cases write the text field in the same way: they store the formatted
                // result, or clear it when this trigger index was the last writer.
                switch (param.StrOutputDatatype.ToLower())
                {
                    case "string":
                    case "decimal 2 digits":
                    case "decimal 3 digits":
                    case "decimal 4 digits":
                    case "decimal 5 digits":
                        ExtendedMaterialTextField textbox = (ExtendedMaterialTextField)Output;
                        if (strResult != null)
                        {
                            textbox.Text = commfns.ConvertToDecimalPoint(param.StrOutputDatatype, strResult.ToString(), textbox.IsRoundoff);
                            textbox.ValueChangeTriggeredIndex = param.StrTriggerIndex;
                        }
                        else
                        {
                            if (textbox.ValueChangeTriggeredIndex == param.StrTriggerIndex)
                            {
                                textbox.Text = commfns.ConvertToDecimalPoint(param.StrOutputDatatype, "", textbox.IsRoundoff);
                            }

                        }
                        break;
                    default:
                        ExtendedMaterialTextField textbox1 = (ExtendedMaterialTextField)Output;
                        if (strResult != null)
                        {
                            textbox1.Text = commfns.ConvertToDecimalPoint(param.StrOutputDatatype, strResult.ToString(), textbox1.IsRoundoff);
                            textbox1.ValueChangeTriggeredIndex = param.StrTriggerIndex;
                        }
                        else
                        {
                            if (textbox1.ValueChangeTriggeredIndex == param.StrTriggerIndex)
                            {
                                textbox1.Text = commfns.ConvertToDecimalPoint(param.StrOutputDatatype, "", textbox1.IsRoundoff);
                            }

                        }
                        break;
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Recomputes footer totals for the table whose ID is intOTM. It reads that table's field
        /// definitions from the FieldDetails JSON and calls FooterCalculation for each field marked
        /// Footer "1". With isAllTbl true every footer field is handled; otherwise only the field
        /// named strOutputFieldName.
        /// </summary>
        public void FooterCalculationOnTable(string strOutputFieldName, int intOTM, bool isAllTbl)
        {
            try
            {
                // Locates the repeater view for the table ID among AllOTMTables; its Index selects
                // the JSON section to read.
                RepeaterView dynamicTeam = (RepeaterView)cflowfns.FindOTMTableByID(intOTM, AllOTMTables);
                // Field definitions for a table sit under the key "Table" plus Index + 2. For
                // example, a repeater with Index 0 reads "Table2".
                JToken token = JObject.Parse(FieldDetails.ToString())["Table" + (dynamicTeam.Index + 2).ToString()];

                List<FieldDetails> FieldDetailstbl;
                // Null JSON values are ignored during deserialization, so the matching
                // FieldDetails properties keep their defaults.
                FieldDetailstbl = JsonConvert.DeserializeObject<List<FieldDetails>>(token.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                string AltFieldName = "";
                if (FieldDetailstbl.Count > 0)
                {
                    for (int a = 0; a < FieldDetailstbl.Count; a++)
                    {

                        FieldDetails FArr = FieldDetailstbl[a];
                        // Get Alternate Field Name.
                        bool FooterAdd = false;

                        // When isAllTbl is true, the field name filter is skipped and every footer
                        // field is recalculated.
                        if (isAllTbl == true)
                        {
                            if (FArr.Footer == "1")
                            {
                                FooterAdd = true;
                            }
                        }
                        else if (strOutputFieldName == FArr.Field_Name.ToString())
                        {
                            if (FArr.Footer == "1")
                            {
                                FooterAdd = true;
                            }
                        }

                        if (FooterAdd)
                        {
                            AltFieldName = FArr.Alternate_Field;
                            // The footer target is named after the field plus " Total". For
                            // example, field "Amount" feeds "Amount Total", with the field's
                            // alternate name passed along.
                            FooterCalculation(FArr.Field_Name, FArr.Field_Name + " Total", AltFieldName);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions while reading or deserializing the table definitions stop the footer
                // pass; only IsBusy is reset.
                IsBusy = false;
            }
        }
    }
}
