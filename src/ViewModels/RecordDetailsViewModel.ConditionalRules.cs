/*
 * Applies conditional form rules on a record details screen. It totals a table column into footer
 * fields, and it evaluates rule parameters to make target controls required, read-only or hidden.
 * Each Condition method picks its row scope the same way: a trigger control inside a table limits
 * the rule to that control's row, a target outside any table is handled once with row 0, and a
 * table target is evaluated and updated once per row. The Set methods find the target through
 * cflowfns in the shared AllTblControls and AllSectionControls collections and cast it by field
 * type. They then reach neighbouring labels and icons by fixed child positions in the layout tree,
 * so they depend on how those controls were built. Every public method catches all exceptions and
 * only sets IsBusy to false, so a failed cast or lookup leaves the form partly updated with no
 * error raised.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using ZalriTix.CustomControls;
using ZalriTix.CustomControls.RadioButton;
using ZalriTix.Custom_Renderer;
using ZalriTix.Services;
using DLToolkit.Forms.Controls;
using ZalriTix.Helpers;
using ZalriTix.Models;
using Xamarin.Forms;
using XF.Material.Forms.UI.Dialogs;
using Xamarin.Essentials;
using System.IO;
using System.ComponentModel;
using Plugin.DownloadManager;
using Rg.Plugins.Popup.Extensions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Sums every row's value in one table column and writes the total into the footer named
        /// strFooter. When strAlternateFooter is not empty, it also writes the total into that
        /// section field. Nothing happens when the field is not in a table or has no row controls.
        /// strAlternateFooter must not be null, because its Length is read.
        /// </summary>
        public void FooterCalculation(string strFieldName, string strFooter, string strAlternateFooter)
        {
            try
            {
                double totalValue = 0;

                // A table index of -1 means the field is not part of a table, so there is no
                // column to total.
                int tableIndex = commfns.GetTableIndexFromFieldName(strFieldName);

                if (tableIndex != -1)
                {
                    // Returns one control per table row for this column. Each is cast to
                    // ExtendedMaterialTextField below, so the column must be built from that type,
                    // or the cast throws and the method stops in the catch before any footer is
                    // written.
                    List<Object> ExtEditorList = cflowfns.FindAllElementByFieldInOTM(strFieldName, tableIndex, AllTblControls, AllSectionControls);

                    if (ExtEditorList.Count > 0)
                    {
                        for (int j = 0; j < ExtEditorList.Count; j++)
                        {
                            var entry = (ExtendedMaterialTextField)ExtEditorList[j];

                            // An empty cell is counted as "0" run through the same conversion, so
                            // blank rows add nothing but still follow the column's data type and
                            // rounding. For example, cells that convert to 12.5, empty and 7 give
                            // 12.5 + 0 + 7 = 19.5.
                            if (entry.Text.ToString().Length > 0)
                            {
                                totalValue = totalValue + Convert.ToDouble(commfns.ReplaceComma(commfns.ConvertToDecimalPoint(entry.DataType.ToLower(), entry.Text, entry.IsRoundoff)));
                            }
                            else
                            {
                                totalValue = totalValue + Convert.ToDouble(commfns.ReplaceComma(commfns.ConvertToDecimalPoint(entry.DataType.ToLower(), "0", entry.IsRoundoff)));
                            }
                        }
                        var tableCntlItem = (ExtendedMaterialTextField)ExtEditorList[0];
                        // Footers are looked up in AllOTMFooters, not among the table cells. A
                        // footer that is not found is skipped, but the alternate footer below is
                        // still updated.
                        var FooterElement = cflowfns.FindFooterElementByField(strFooter, AllOTMFooters);
                        if (FooterElement != null)
                        {
                            var footerField = (ExtendedMaterialTextField)FooterElement;
                            // The double total is turned back into text using the footer's own
                            // data type and rounding flag, so the footer's display can round
                            // differently from the cells it sums.
                            footerField.Text = commfns.ConvertToDecimalPoint(footerField.DataType.ToString(), totalValue.ToString(), footerField.IsRoundoff);
                        }
                        if (strAlternateFooter.Length > 0)
                        {
                            var AlternateFooterElement = cflowfns.FindElementByField(strAlternateFooter, AllSectionControls);
                            // The runtime type name decides the cast. An ExtendedEditor is
                            // converted with an empty data type string, and any other control is
                            // taken to be an ExtendedMaterialTextField.
                            if (AlternateFooterElement.GetType().Name.ToString().ToLower() == "extendededitor")
                            {
                                var AlternateFooterField = (ExtendedEditor)AlternateFooterElement;
                                AlternateFooterField.Text = commfns.ConvertToDecimalPoint("", totalValue.ToString(), AlternateFooterField.IsRoundoff);
                            }
                            else
                            {
                                var AlternateFooterField = (ExtendedMaterialTextField)AlternateFooterElement;
                                AlternateFooterField.Text = commfns.ConvertToDecimalPoint(AlternateFooterField.DataType.ToString(), totalValue.ToString(), AlternateFooterField.IsRoundoff);
                            }
                            // Only the alternate footer is put through the change event. Setting
                            // Text on the table footer above does not call its handler from here.
                            TriggerControlChangeEvent(AlternateFooterElement);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed and clearing IsBusy is the only recovery, so callers
                // get no sign that a total was not written.
                IsBusy = false;
            }
        }

        //To call event on every control change
        public void TriggerControlChangeEvent(object fromCntl)
        {
            try
            {
                // GetDeclaredMethod searches only members declared on the control's exact runtime
                // type, not inherited ones. A type that does not itself declare ExtendedUnfocused
                // yields null, so Invoke throws into the catch and no handler runs. Several
                // overloads with that name also throw here.
                MethodInfo myMethodInfo = fromCntl.GetType().GetTypeInfo().GetDeclaredMethod("ExtendedUnfocused");
                // The handler is called like an event, with the control as the sender and null as
                // the event arguments, so the handler must accept a null second argument.
                myMethodInfo.Invoke(fromCntl, new object[] { fromCntl, null });
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        //To make mandatory
        public void ConditionMandatory(ConditionalOperationParams mandateParam)
        {
            // Decides which rows of the target field a required rule covers. For each such row, it
            // evaluates the rule with CheckConditionalOperation and hands the result to
            // SetMandatoryToControl.
            try
            {
                string[] StrArrField = mandateParam.StrField.Split(',');
                string[] StrArrField_Type = mandateParam.StrField_Type.Split(',');
                string[] StrArrOperator = mandateParam.StrOperator.Split(',');
                string[] StrArrValue = mandateParam.StrValue.Split(',');
                string[] StrArrConjuction = mandateParam.StrConjuction.Split(',');
                string[] OperatorValues = new string[StrArrField.Length];
                string[] DurationValues = new string[StrArrField.Length];
                string[] StrArrDataType = mandateParam.StrFieldDatatype.Split(',');
                int rowindex = 0;
                int index = -1;

                // With no trigger control, index stays -1, and the scope then depends only on
                // where the target field lives.
                if (mandateParam.FromCntl != null)
                {
                    // FieldName is read by reflection, so any trigger control type works if it has
                    // a FieldName property with a non-null value. Otherwise this throws and the
                    // rule is not applied at all.
                    var fieldname = mandateParam.FromCntl.GetType().GetRuntimeProperty("FieldName").GetValue(mandateParam.FromCntl, null).ToString();

                    index = commfns.GetTableIndexFromFieldName(fieldname);
                }

                // When the trigger sits in a table, only the row that fired is evaluated and
                // updated; for example, editing row 3 touches the target in row 3 only. If the
                // target itself is not in a table, SetMandatoryToControl ignores the row and uses
                // the section control.
                if (index > -1)
                {
                    rowindex = cflowfns.FindRowIndexByControl(mandateParam.FromCntl, AllTblControls);

                    bool CheckCon = CheckConditionalOperation(mandateParam, rowindex);

                    SetMandatoryToControl(mandateParam.StrOutputFieldName, mandateParam.StrOutputFieldType, mandateParam.StrOutputDataType, CheckCon, rowindex);
                }
                else
                {
                    var istbl = false;

                    int tableIndex = 0;

                    tableIndex = commfns.GetTableIndexFromFieldName(mandateParam.StrOutputFieldName);

                    if (tableIndex > -1)
                    {
                        istbl = true;
                    }

                    if (istbl == false)
                    {
                        // A section-level target is evaluated once, with row 0 passed to the
                        // condition check.
                        bool CheckCon = CheckConditionalOperation(mandateParam, rowindex);

                        SetMandatoryToControl(mandateParam.StrOutputFieldName, mandateParam.StrOutputFieldType, mandateParam.StrOutputDataType, CheckCon, rowindex);
                    }
                    else
                    {
                        List<object> filteredCntls = new List<object>();

                        // The number of rows comes from how many controls the target field has in
                        // its table. Each row index r from 0 upward is evaluated on its own, so a
                        // table with 4 rows gives 4 evaluations and 4 updates.
                        filteredCntls = cflowfns.FindAllElementByFieldInOTM(mandateParam.StrOutputFieldName, tableIndex, AllTblControls, AllSectionControls);
                        for (int r = 0; r < filteredCntls.Count; r++)
                        {
                            bool CheckCon = CheckConditionalOperation(mandateParam, r);

                            SetMandatoryToControl(mandateParam.StrOutputFieldName, mandateParam.StrOutputFieldType, mandateParam.StrOutputDataType, CheckCon, r);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Finds the target control for one row, or the section control when the field is not in a
        /// table. It then sets the control's IsRequired flag and shows or hides its required
        /// marker. The marker is always child 1 of child 0 of an ancestor StackLayout, and how many
        /// levels up that ancestor sits depends on the field type.
        /// </summary>
        public void SetMandatoryToControl(string strOutputFieldName, string strOutputFieldType, string strOutputDatatype, bool IsMandatory, int intRowIndex)
        {
            try
            {
                int tableIndex = commfns.GetTableIndexFromFieldName(strOutputFieldName);
                // The placeholder object is always replaced by the lookup result; only a null
                // result skips the update.
                Object OutputControl = new object();

                if (tableIndex > -1)
                {
                    OutputControl = cflowfns.FindElementByFieldInOTM(strOutputFieldName, tableIndex, intRowIndex, AllTblControls, AllSectionControls);
                }
                else
                {
                    OutputControl = cflowfns.FindElementByField(strOutputFieldName, AllSectionControls);
                }

                if (OutputControl != null)
                {
                    // Field type strings are matched exactly, including letter case, and an
                    // unrecognised type leaves the control unchanged.
                    switch (strOutputFieldType)
                    {
                        case "TextBox":

                            // Text boxes are split by data type because Date and Time values are
                            // shown in picker controls rather than text fields.
                            switch (strOutputDatatype)
                            {
                                case "Date":
                                    var dateControl = (ExtendedDatePicker)OutputControl;
                                    dateControl.IsRequired = IsMandatory;

                                    // For pickers, child 0 of the control's own parent StackLayout
                                    // is the header row, and child 1 of that row is the required
                                    // marker.
                                    var CntlLabel = (XF.Material.Forms.UI.MaterialLabel)((StackLayout)((StackLayout)dateControl.Parent).Children[0]).Children[1];
                                    CntlLabel.IsVisible = IsMandatory;
                                    break;

                                case "Time":
                                    var tableCntlItem = (ExtendedTimePicker)OutputControl;
                                    tableCntlItem.IsRequired = IsMandatory;

                                    var CntlLabeL = (XF.Material.Forms.UI.MaterialLabel)((StackLayout)((StackLayout)tableCntlItem.Parent).Children[0]).Children[1];
                                    CntlLabeL.IsVisible = IsMandatory;
                                    break;

                                default:
                                    var ExtCntl = (ExtendedMaterialTextField)OutputControl;
                                    ExtCntl.IsRequired = IsMandatory;

                                    // Plain text fields sit one level deeper than pickers, so the
                                    // header row is found under the grandparent StackLayout.
                                    var CntLabe1 = (XF.Material.Forms.UI.MaterialLabel)((StackLayout)((StackLayout)((StackLayout)ExtCntl.Parent).Parent).Children[0]).Children[1];
                                    CntLabe1.IsVisible = IsMandatory;
                                    break;
                            }
                            break;

                        case "File":
                            var tableCntlItemF = (ExtendedMaterialLabel)OutputControl;
                            tableCntlItemF.IsRequired = IsMandatory;

                            // File cells are wrapped in a card, so the header is under the
                            // great-grandparent: label, StackLayout, MaterialCard, and then the
                            // StackLayout that holds the header.
                            var CntlLabelF = (XF.Material.Forms.UI.MaterialLabel)((StackLayout)((StackLayout)((XF.Material.Forms.UI.MaterialCard)((StackLayout)tableCntlItemF.Parent).Parent).Parent).Children[0]).Children[1];
                            CntlLabelF.IsVisible = IsMandatory;
                            break;

                        // Image and Signature are both represented by a label here and, like plain
                        // text fields, find their header under the grandparent StackLayout.
                        case "Image":
                        case "Signature":
                            var tableCntlItemI = (ExtendedMaterialLabel)OutputControl;
                            tableCntlItemI.IsRequired = IsMandatory;

                            var CntlLabelI = (XF.Material.Forms.UI.MaterialLabel)((StackLayout)((StackLayout)((StackLayout)tableCntlItemI.Parent).Parent).Children[0]).Children[1];
                            CntlLabelI.IsVisible = IsMandatory;
                            break;

                        case "TextBoxMultiLine":
                            var tableCntlItemM = (ExtendedEditor)OutputControl;
                            tableCntlItemM.IsRequired = IsMandatory;

                            var CntlLabelM = (XF.Material.Forms.UI.MaterialLabel)((StackLayout)((StackLayout)tableCntlItemM.Parent).Children[0]).Children[1];
                            CntlLabelM.IsVisible = IsMandatory;
                            break;

                        case "DropDownList":
                            var tableCntlItemD = (ExtendedPicker)OutputControl;
                            tableCntlItemD.IsRequired = IsMandatory;

                            var CntlLabelD = (XF.Material.Forms.UI.MaterialLabel)((StackLayout)((StackLayout)tableCntlItemD.Parent).Children[0]).Children[1];
                            CntlLabelD.IsVisible = IsMandatory;
                            break;

                        case "MS-DropDownList":
                        case "CheckBoxList":
                            // Multi-select lists and checkbox lists are both shown as an
                            // ExtendedButton, so one case serves both.
                            var tableCntlItemB = (ExtendedButton)OutputControl;
                            tableCntlItemB.IsRequired = IsMandatory;

                            var CntlLabelB = (XF.Material.Forms.UI.MaterialLabel)((StackLayout)((StackLayout)tableCntlItemB.Parent).Children[0]).Children[1];
                            CntlLabelB.IsVisible = IsMandatory;
                            break;

                        case "HTMLEditor":
                            var tableCntlItemH = (TEditorHtmlView)OutputControl;
                            tableCntlItemH.IsRequired = IsMandatory;

                            var CntlLabelH = (XF.Material.Forms.UI.MaterialLabel)((StackLayout)((StackLayout)tableCntlItemH.Parent).Children[0]).Children[1];
                            CntlLabelH.IsVisible = IsMandatory;
                            break;

                        case "CheckBox":
                            var tableCntlItemC = (ExtendedMaterialSwitch)OutputControl;
                            tableCntlItemC.IsRequired = IsMandatory;
                            var CntlLabelC = (XF.Material.Forms.UI.MaterialLabel)((StackLayout)((StackLayout)tableCntlItemC.Parent).Children[0]).Children[1];
                            CntlLabelC.IsVisible = IsMandatory;
                            break;

                        case "RadioButtonList":
                            var tableCntlItemR = (BindableRadioGroup)OutputControl;
                            tableCntlItemR.IsRequired = IsMandatory;

                            var CntlLabelR = (XF.Material.Forms.UI.MaterialLabel)((StackLayout)((StackLayout)tableCntlItemR.Parent).Children[0]).Children[1];
                            CntlLabelR.IsVisible = IsMandatory;
                            break;

                        case "URL":
                            var tableCntlItemE = (ExtendedEditor)OutputControl;
                            tableCntlItemE.IsRequired = IsMandatory;

                            // URL editors are nested one level deeper than multi-line editors, so
                            // the same control type needs the grandparent here.
                            var CntlLabelE = (XF.Material.Forms.UI.MaterialLabel)((StackLayout)((StackLayout)((StackLayout)tableCntlItemE.Parent).Parent).Children[0]).Children[1];
                            CntlLabelE.IsVisible = IsMandatory;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // If a cast in the layout walk fails, IsRequired has already been set, but the
                // marker label keeps its previous visibility.
                IsBusy = false;
            }
        }

        //To make Readonly
        public void ConditionReadonly(ConditionalOperationParams param)
        {
            // Uses the same row scoping as ConditionMandatory, but passes the rule's result to
            // SetReadonlyToControl, where true means read-only.
            try
            {
                string[] StrArrField = param.StrField.Split(',');
                string[] StrArrField_Type = param.StrField_Type.Split(',');
                string[] StrArrOperator = param.StrOperator.Split(',');
                string[] StrArrValue = param.StrValue.Split(',');
                string[] StrArrConjuction = param.StrConjuction.Split(',');
                string[] OperatorValues = new string[StrArrField.Length];
                string[] DurationValues = new string[StrArrField.Length];
                string[] StrArrDataType = param.StrFieldDatatype.Split(',');
                int rowindex = 0;
                int index = -1;

                if (param.FromCntl != null)
                {
                    var fieldname = param.FromCntl.GetType().GetRuntimeProperty("FieldName").GetValue(param.FromCntl, null).ToString();

                    index = commfns.GetTableIndexFromFieldName(fieldname);
                }

                if (index > -1)
                {
                    rowindex = cflowfns.FindRowIndexByControl(param.FromCntl, AllTblControls);

                    bool CheckCon = CheckConditionalOperation(param, rowindex);

                    SetReadonlyToControl(param.StrOutputFieldName, param.StrOutputFieldType, param.StrOutputDataType, CheckCon, rowindex);
                }
                else
                {
                    var istbl = false;

                    int tableIndex = commfns.GetTableIndexFromFieldName(param.StrOutputFieldName);

                    if (tableIndex > -1)
                    {
                        istbl = true;
                    }

                    if (istbl == false)
                    {
                        bool CheckCon = CheckConditionalOperation(param, rowindex);

                        SetReadonlyToControl(param.StrOutputFieldName, param.StrOutputFieldType, param.StrOutputDataType, CheckCon, rowindex);
                    }
                    else
                    {
                        List<object> filteredCntls = new List<object>();

                        // The row count comes from the target field's controls, not the trigger's,
                        // and each row index gets its own evaluation.
                        filteredCntls = cflowfns.FindAllElementByFieldInOTM(param.StrOutputFieldName, tableIndex, AllTblControls, AllSectionControls);
                        for (int r = 0; r < filteredCntls.Count; r++)
                        {
                            bool CheckCon = CheckConditionalOperation(param, r);

                            SetReadonlyToControl(param.StrOutputFieldName, param.StrOutputFieldType, param.StrOutputDataType, CheckCon, r);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Applies a read-only result to one target control. Most types are simply disabled with
        /// IsEnabled set to the opposite of IsReadonly. File, Image and Signature fields stay
        /// enabled and instead show or hide their action icons, which are found by fixed positions
        /// in the layout.
        /// </summary>
        public void SetReadonlyToControl(string strOutputFieldName, string strOutputFieldType, string strOutputDatatype, bool IsReadonly, int intRowIndex)
        {
            try
            {
                int tableIndex = commfns.GetTableIndexFromFieldName(strOutputFieldName);
                Object OutputControl = new object();

                if (tableIndex > -1)
                {
                    OutputControl = cflowfns.FindElementByFieldInOTM(strOutputFieldName, tableIndex, intRowIndex, AllTblControls, AllSectionControls);
                }
                else
                {
                    OutputControl = cflowfns.FindElementByField(strOutputFieldName, AllSectionControls);
                }

                if (OutputControl != null)
                {
                    switch (strOutputFieldType)
                    {
                        case "TextBox":
                            switch (strOutputDatatype)
                            {
                                case "Date":
                                    var dateControl = (ExtendedDatePicker)OutputControl;
                                    dateControl.IsEnabled = !IsReadonly;
                                    break;

                                case "Time":
                                    var tableCntlItem = (ExtendedTimePicker)OutputControl;
                                    tableCntlItem.IsEnabled = !IsReadonly;
                                    break;

                                default:
                                    var ExtCntl = (ExtendedMaterialTextField)OutputControl;
                                    ExtCntl.IsEnabled = !IsReadonly;
                                    break;
                            }
                            break;

                        case "File":
                            var CardStack = (StackLayout)((ExtendedMaterialLabel)OutputControl).Parent;
                            // Child 0 of the card is a StackLayout whose child 0 is the file name
                            // label and whose child 2 is the icon row. The icons are ordered
                            // upload, download, delete.
                            var Card = (ExtendedFrame)CardStack.Parent;
                            var fileIconStack = (StackLayout)((StackLayout)Card.Children[0]).Children[2];
                            var fileUploadIcon = (Label)fileIconStack.Children[0];
                            var fileDownloadIcon = (Label)fileIconStack.Children[1];
                            var fileDeleteIcon = (Label)fileIconStack.Children[2];
                            var fileNameLabel = (ExtendedMaterialLabel)((StackLayout)Card.Children[0]).Children[0];
                            // isvisible takes the upload icon's enabled state, not its current
                            // visibility, so an icon that is hidden but enabled can reappear when
                            // the rule stops applying.
                            bool isvisible = false;

                            // On a read-only form the current state is treated as not editable,
                            // whatever fileUploadIcon currently shows.
                            if (IsReadonlyForm == false)
                            {
                                isvisible = fileUploadIcon.IsEnabled;
                            }

                            // Download stays visible in every case, even when the rule makes the
                            // field read-only.
                            fileDownloadIcon.IsVisible = true;

                            if (IsReadonly)
                            {
                                fileUploadIcon.IsVisible = false;
                                fileDeleteIcon.IsVisible = false;
                            }
                            else
                            {
                                fileUploadIcon.IsVisible = isvisible;

                                if (isvisible)
                                {
                                    // Delete is offered only when a file is attached, judged by
                                    // the name label not reading "no file" in any letter case. For
                                    // example, "Report.pdf" shows delete and "No File" hides it.
                                    fileDeleteIcon.IsVisible = (fileNameLabel.Text.ToLower() != "no file");
                                }
                                else
                                {
                                    fileDeleteIcon.IsVisible = false;
                                }
                            }
                            break;

                        case "TextBoxMultiLine":
                            var tableCntlItemM = (ExtendedEditor)OutputControl;
                            tableCntlItemM.IsEnabled = !IsReadonly;
                            break;

                        case "DropDownList":
                            var tableCntlItemD = (ExtendedPicker)OutputControl;
                            tableCntlItemD.IsEnabled = !IsReadonly;
                            break;

                        case "MS-DropDownList":
                        case "CheckBoxList":
                            var tableCntlItemB = (ExtendedButton)OutputControl;
                            tableCntlItemB.IsEnabled = !IsReadonly;
                            break;

                        case "HTMLEditor":
                            var tableCntlItemH = (TEditorHtmlView)OutputControl;
                            tableCntlItemH.IsEnabled = !IsReadonly;
                            break;

                        case "CheckBox":
                            var tableCntlItemC = (ExtendedMaterialSwitch)OutputControl;
                            tableCntlItemC.IsEnabled = !IsReadonly;
                            break;

                        case "RadioButtonList":
                            var tableCntlItemR = (BindableRadioGroup)OutputControl;
                            tableCntlItemR.IsEnabled = !IsReadonly;
                            break;

                        case "Image":
                            var stmMain = (StackLayout)((ExtendedMaterialLabel)OutputControl).Parent;
                            var imageIconStack = stmMain.Children[1] as StackLayout;
                            // The image icon row is ordered delete, download, upload, the reverse
                            // of the File icon row.
                            var imageDeleteIcon = (Image)imageIconStack.Children[0];
                            var imageDownloadIcon = (Image)imageIconStack.Children[1];
                            var imageUploadIcon = (Image)imageIconStack.Children[2];
                            // Child 2 of the image stack holds the stored paths joined by '~'.
                            // More than one part after the split is what decides whether the
                            // delete icon is shown.
                            var paths = ((ExtendedMaterialLabel)stmMain.Children[2]).Text.Split('~');
                            bool isVisible = false;

                            if (IsReadonlyForm == false)
                            {
                                isVisible = imageUploadIcon.IsEnabled;
                            }

                            // Unlike File, download is hidden too when the field is read-only, and
                            // otherwise it is shown only while uploading is allowed.
                            if (IsReadonly)
                            {
                                imageUploadIcon.IsVisible = false;
                                imageDownloadIcon.IsVisible = false;
                                imageDeleteIcon.IsVisible = false;
                            }
                            else
                            {
                                imageUploadIcon.IsVisible = isVisible;
                                imageDownloadIcon.IsVisible = isVisible;

                                if (isVisible)
                                {
                                    // For example, the text "a~b" splits into 2 parts and shows
                                    // delete, while an empty text or a lone "a" gives 1 part and
                                    // hides it.
                                    imageDeleteIcon.IsVisible = (paths.Length > 1);
                                }
                                else
                                {
                                    imageDeleteIcon.IsVisible = false;
                                }
                            }
                            break;

                        case "URL":
                            var tableCntlItemE = (ExtendedEditor)OutputControl;
                            tableCntlItemE.IsEnabled = !IsReadonly;
                            break;

                        case "Signature":
                            var CntMain = (StackLayout)((ExtendedMaterialLabel)OutputControl).Parent;
                            var layout2 = (StackLayout)CntMain.Children[1];
                            // The signature icon row holds the sign icon at child 0 and the delete
                            // icon at child 1, and both are always shown or hidden together.
                            var signIcon = (XF.Material.Forms.UI.MaterialLabel)layout2.Children[0];
                            var signDeleteIcon = (XF.Material.Forms.UI.MaterialLabel)layout2.Children[1];

                            // Signature ignores the icons' enabled state. A read-only form hides
                            // both icons; otherwise they follow the rule result alone.
                            if (IsReadonlyForm)
                            {
                                signIcon.IsVisible = signDeleteIcon.IsVisible = false;
                            }
                            else
                            {
                                signIcon.IsVisible = signDeleteIcon.IsVisible = !IsReadonly;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A cast failure in any of the layout walks ends here, and icons already changed
                // before the failure keep their new state.
                IsBusy = false;
            }
        }  

        //To make Invisible
        public void ConditionInvisible(ConditionalOperationParams invisibleParam)
        {
            // Uses the same row scoping as the other Condition methods and passes each affected
            // row's result to SetVisibilityToControl.
            try
            {
                string[] StrArrField = invisibleParam.StrField.Split(',');
                string[] StrArrField_Type = invisibleParam.StrField_Type.Split(',');
                string[] StrArrOperator = invisibleParam.StrOperator.Split(',');
                string[] StrArrValue = invisibleParam.StrValue.Split(',');
                string[] StrArrConjuction = invisibleParam.StrConjuction.Split(',');
                string[] OperatorValues = new string[StrArrField.Length];
                string[] DurationValues = new string[StrArrField.Length];
                string[] StrArrDataType = invisibleParam.StrFieldDatatype.Split(',');
                int rowindex = 0;
                int index = -1;

                if (invisibleParam.FromCntl != null)
                {
                    var fieldname = invisibleParam.FromCntl.GetType().GetRuntimeProperty("FieldName").GetValue(invisibleParam.FromCntl, null).ToString();

                    index = commfns.GetTableIndexFromFieldName(fieldname);
                }

                if (index > -1)
                {
                    rowindex = cflowfns.FindRowIndexByControl(invisibleParam.FromCntl, AllTblControls);

                    bool CheckCon = CheckConditionalOperation(invisibleParam, rowindex);

                    SetVisibilityToControl(invisibleParam.StrOutputFieldName, invisibleParam.StrOutputFieldType, invisibleParam.StrOutputDataType, CheckCon, rowindex);
                }
                else
                {
                    int tableIndex = commfns.GetTableIndexFromFieldName(invisibleParam.StrOutputFieldName);

                    // A table index of -1 means the target is a section field, which is evaluated
                    // once with row 0.
                    if (!(tableIndex > -1))
                    {
                        bool CheckCon = CheckConditionalOperation(invisibleParam, rowindex);

                        SetVisibilityToControl(invisibleParam.StrOutputFieldName, invisibleParam.StrOutputFieldType, invisibleParam.StrOutputDataType, CheckCon, rowindex);
                    }
                    else
                    {
                        List<object> filteredCntls = new List<object>();

                        // Each row of the target's table column is evaluated with its own row
                        // index r, so the visibility call is made once per row.
                        filteredCntls = cflowfns.FindAllElementByFieldInOTM(invisibleParam.StrOutputFieldName, tableIndex, AllTblControls, AllSectionControls);
                        for (int r = 0; r < filteredCntls.Count; r++)
                        {
                            bool CheckCon = CheckConditionalOperation(invisibleParam, r);

                            SetVisibilityToControl(invisibleParam.StrOutputFieldName, invisibleParam.StrOutputFieldType, invisibleParam.StrOutputDataType, CheckCon, r);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }
    }
}
