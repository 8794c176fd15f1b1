/*
 * Evaluates rule conditions against the current values of form controls and shows or hides a
 * dependent field's container. Each condition is a set of index-aligned arrays: field, field type,
 * operator, value, conjunction, datatype and brackets. For each index, the field's control is
 * found in the form sections, or in a repeating table row when the field name maps to a table
 * index. Its value is read as a string and passed with its operator to the cflowfns builders. The
 * pieces are joined with && or ||, wrapped in parentheses and evaluated by NCalc. Every method
 * catches all exceptions, clears IsBusy and returns false or does nothing.
 */
using ZalriTix.CustomControls;
using ZalriTix.CustomControls.RadioButton;
using ZalriTix.Custom_Renderer;
using ZalriTix.Helpers;
using ZalriTix.Models;
using NCalc;
using ProgressRingControl.Forms.Plugin;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Xamarin.Forms;
using XF.Material.Forms.UI;

namespace ZalriTix.ViewModels
{
	public partial class RecordDetailsViewModel : INotifyPropertyChanged
	{
		#region Null-Cater Methods
		/// <summary>
		/// Finds the output field's control, in the given table row when the field belongs to a
		/// table and otherwise in the section controls, then walks up a fixed number of Parent
		/// levels to the container that wraps it. The flag is inverted: IsVisible true hides the
		/// container and false shows it. The number of Parent hops depends on the field type and
		/// must match how each control type is nested when the form is built.
		/// </summary>
		public void SetVisibilityToControl(string strOutputFieldName, string strOutputFieldType, string strOutputDatatype, bool IsVisible, int intRowIndex)
		{
			try
			{
				// A value above -1 means the field sits in a repeating table, so the row index is
				// used to pick the control in that row.
				int intTblIndex = commfns.GetTableIndexFromFieldName(strOutputFieldName);
				object obj = new object();
				if (intTblIndex > -1)
				{
					obj = cflowfns.FindElementByFieldInOTM(strOutputFieldName, intTblIndex, intRowIndex, AllTblControls, AllSectionControls);
				}
				else
				{
					obj = cflowfns.FindElementByField(strOutputFieldName, AllSectionControls);
				}

				//this portion is to show or hide the dependent field
				if (obj != null)
					switch (strOutputFieldType)
					{
						case "TextBox":
							// Date and time fields are direct children of their StackLayout. Other
							// text boxes are nested one level deeper, so they need two Parent
							// hops.
							if (strOutputDatatype == "Date")
								((StackLayout)((ExtendedDatePicker)obj).Parent).IsVisible = !IsVisible;
							else if (strOutputDatatype == "Time")
								((StackLayout)((ExtendedTimePicker)obj).Parent).IsVisible = !IsVisible;
							else
								((StackLayout)((StackLayout)((ExtendedMaterialTextField)obj).Parent).Parent).IsVisible = !IsVisible;
							break;
						// File controls are found by their label, which sits inside a StackLayout
						// inside a MaterialCard, so the outer StackLayout is three levels up.
						case "File":
							((StackLayout)((MaterialCard)((StackLayout)((ExtendedMaterialLabel)obj).Parent).Parent).Parent).IsVisible = !IsVisible;
							break;
						case "LargeTextBox":
						case "TextBoxMultiLine":
							((StackLayout)((ExtendedEditor)obj).Parent).IsVisible = !IsVisible;
							break;
						case "DropDownList":
							((StackLayout)((ExtendedPicker)obj).Parent).IsVisible = !IsVisible;
							break;
						case "MS-DropDownList":
						case "CheckBoxList":
							((StackLayout)((ExtendedButton)obj).Parent).IsVisible = !IsVisible;
							break;
						case "HTMLEditor":
							((StackLayout)((TEditorHtmlView)obj).Parent).IsVisible = !IsVisible;
							break;
						case "CheckBox":
							((StackLayout)((ExtendedMaterialSwitch)obj).Parent).IsVisible = !IsVisible;
							break;
						case "RadioButtonList":
							((StackLayout)((BindableRadioGroup)obj).Parent).IsVisible = !IsVisible;
							break;
						case "Image":
							((StackLayout)((StackLayout)((ExtendedMaterialLabel)obj).Parent).Parent).IsVisible = !IsVisible;
							break;
						case "URL":
							((StackLayout)((StackLayout)((ExtendedEditor)obj).Parent).Parent).IsVisible = !IsVisible;
							break;
						case "Signature":
							((StackLayout)((StackLayout)((ExtendedMaterialLabel)obj).Parent).Parent).IsVisible = !IsVisible;
							break;
						default:
							break;
					}

			}
			catch (Exception ex)
			{
				IsBusy = false;
			}
		}
		/// <summary>
		/// Runs the conditions triggered by a change in fromCntl and returns whether they hold. The
		/// row to evaluate depends on where the triggering field and the output field live. If the
		/// trigger is in a table, only its own row is evaluated. If only the output is in a table,
		/// every row of the output field is evaluated. Otherwise row 0 is used. A null fromCntl
		/// returns false.
		/// </summary>
		public bool ConditionMathCalculation(object fromCntl, string strOutputFieldName,
			string[] strField,
			string[] strField_Type,
			string[] strOperator,
			string[] strValue,
			string[] strConjuction,
			string[] strFieldDatatype,
			string[] strOpenBrackets,
			string[] strCloseBrackets
			)
		{
			try
			{
				bool blnResult = false;
				int intRowIndex = 0;
				if (fromCntl != null)
				{
					// FieldName is read by reflection, so any control passed in must expose a
					// public FieldName property with a non-null value. Otherwise the catch returns
					// false.
					string strFieldName = fromCntl.GetType().GetRuntimeProperty("FieldName").GetValue(fromCntl, null).ToString();

					if (commfns.GetTableIndexFromFieldName(strFieldName) > -1)
					{
						// The row of the triggering control is looked up among all table controls,
						// so conditions on the same table read values from that one row.
						intRowIndex = cflowfns.FindRowIndexByControl(fromCntl, AllTblControls);
						blnResult = ExecuteConditionaMathCalc(strField, strField_Type, strOperator, strValue, strConjuction, strFieldDatatype, intRowIndex, strOpenBrackets, strCloseBrackets);
					}
					else
					{
						//Get Table Index of an output field, if it's in repeating section then modify condition accordingly for all the rows


						int intTblIndex = commfns.GetTableIndexFromFieldName(strOutputFieldName);
						if (intTblIndex > -1)
						{
							//get all elements for table
							List<object> allElements = cflowfns.FindAllElementByFieldInOTM(strOutputFieldName, intTblIndex, AllTblControls, AllSectionControls);

							// Each pass evaluates the conditions with row index l, and only the
							// result of the final row is kept in blnResult. An empty element list
							// leaves the result false.
							for (int l = 0; l < allElements.Count; l++)
							{
								blnResult = ExecuteConditionaMathCalc(strField, strField_Type, strOperator, strValue, strConjuction, strFieldDatatype, l, strOpenBrackets, strCloseBrackets);
							}
						}
						else
						{
							blnResult = ExecuteConditionaMathCalc(strField, strField_Type, strOperator, strValue, strConjuction, strFieldDatatype, intRowIndex, strOpenBrackets, strCloseBrackets);
						}
					}

				}
				return blnResult;
			}
			catch (Exception ex)
			{
				IsBusy = false;
				return false;
			}
		}
		/// <summary>
		/// Builds an NCalc expression from the index-aligned condition arrays for one row and
		/// evaluates it. All arrays are read at index i for each field, so each must be at least as
		/// long as strField. strConjuction is read only up to the second-to-last index.
		/// strParseField holds each field's current value and strDupValue holds the compared
		/// field's value for ##Name## comparisons. Both arrays are passed whole to the builders
		/// with index i.
		/// </summary>
		public bool ExecuteConditionaMathCalc(string[] strField, string[] strField_Type, string[] strOperator, string[] strValue, string[] strConjuction, string[] strFieldDatatype, int intRowIndex,
			string[] strOpenBrackets, 
			string[] strCloseBrackets)
		{
			try
			{
				string[] strParseField = new string[strField.Length];
				// The expression starts with "(" and gets ")" after the loop, so the whole chain
				// is evaluated as one group.
				string strExpETF = "(";
				string[] strDupValue = new string[strField.Length];
				for (int i = 0; i < strField.Length; i++)
				{
					int intTblIndex = 0;
					intTblIndex = commfns.GetTableIndexFromFieldName(strField[i]);

					// A name whose first two characters are "R_" and that is at least three
					// characters long reads the approval-status picker instead of a form control.
					// This throws if that picker has no selection, because SelectedIndex is then
					// -1.
					if (strField[i].ToString().Length >= 3 && strField[i].ToString().Substring(0, 2).Contains("R_"))
					{
						strParseField[i] = apprControls.ApprovalStatus != null ? apprControls.ApprovalStatus.Items[apprControls.ApprovalStatus.SelectedIndex].ToString() : "";
					}
					else
					{
						object obj = new object();
						if (intTblIndex > -1)
						{
							obj = cflowfns.FindElementByFieldInOTM(strField[i], intTblIndex, intRowIndex, AllTblControls, AllSectionControls);
						}
						else
						{
							obj = cflowfns.FindElementByField(strField[i], AllSectionControls);
						}
						// Each field type maps to one control class. A mismatch throws, and the
						// catch makes the whole condition false. An unlisted type leaves
						// strParseField[i] null.
						switch (strField_Type[i])
						{

							case "Hidden":
							case "TextBox":

								switch (strFieldDatatype[i].ToString().ToLower())
								{
									case "date":
										// The date is printed, cut at the first space to drop any
										// time part, then reparsed and printed with DateFormat.
										// This keeps the comparison text in the same format as the
										// form's dates.
										var picker = (ExtendedDatePicker)obj;
										if (picker.NullableDate.HasValue)
											strParseField[i] = DateTime.Parse(picker.NullableDate.ToString().Split(' ')[0]).ToString(DateFormat);
										else
											strParseField[i] = "";

										break;
									case "time":
										strParseField[i] = ((ExtendedTimePicker)obj).NullableTime.ToString();
										break;
									default:
										var txtBox = (ExtendedMaterialTextField)obj;
										strParseField[i] = commfns.RemoveEmptyDecimalValue(txtBox.Text);

										break;
								}
								break;
							case "TextBoxMultiLine":
								var largetxt = (ExtendedEditor)obj;
								strParseField[i] = commfns.TrimValue(largetxt.Text);
								break;
							case "CheckBoxList":
							case "MS-DropDownList":
								var btn = (ExtendedButton)obj;
								// The placeholder text is stripped, so an unpicked multi-select
								// compares as an empty string.
								strParseField[i] = btn.Text.Replace("Choose an Item", "");
								break;
							case "DropDownList":
								var pickDrp = (ExtendedPicker)obj;
								if (pickDrp.SelectedIndex >= 0)
									strParseField[i] = pickDrp.Items[pickDrp.SelectedIndex];
								else
									strParseField[i] = "";
								break;
							case "CheckBox":
								var chk = (ExtendedMaterialSwitch)obj;
								// A switch becomes the literal "Yes" or "No", so condition values
								// for check boxes must use those words.
								strParseField[i] = chk.IsActivated ? "Yes" : "No";
								break;
							case "RadioButtonList":
								var rdbtn = (BindableRadioGroup)obj;
								if (rdbtn.SelectedIndex > -1)
									strParseField[i] = rdbtn.Items[rdbtn.SelectedIndex].Text;
								else
									strParseField[i] = "";
								break;
							case "File":
							case "Image":
							case "Signature":
								var lblFile = (ExtendedMaterialLabel)obj;
								strParseField[i] = lblFile.Text;
								break;

						}
					}

					// This rewrites the caller's array in place, so a later call with the same
					// array already sees "==".
					if (strOperator[i] == "=")
					{
						strOperator[i] = "==";
					}

					//checking for condition between two fields
					if (strValue[i].Length > 0)
					{
						// A value wrapped in ## names another field by display name, and that
						// field's current value is the right-hand side. For example, "##Total##"
						// has length 9, so Substring(2, 5) gives "Total". A value shorter than
						// four characters, such as "##", makes Substring throw, and the result is
						// false.
						if (strValue[i].Length > 1 && strValue[i].ToLower().Substring(0, 2) == "##" && strValue[i].ToLower().Substring(strValue[i].Length - 2) == "##")
						{
							string dispname = strValue[i].Substring(2, strValue[i].Length - 4);
							// The display-name lookup searches only the section controls, not
							// table rows. The compared field is read with the datatype and field
							// type of the left-hand field, so both fields must be the same kind of
							// control.
							object forValue = cflowfns.FindElementByFieldDispName(dispname, AllSectionControls);
							switch (strField_Type[i])
							{

								case "Hidden":
								case "TextBox":
									switch (strFieldDatatype[i].ToString().ToLower())
									{
										case "date":
											var picker = (ExtendedDatePicker)forValue;
											if (picker.NullableDate.HasValue)
												strDupValue[i] = DateTime.Parse(picker.NullableDate.ToString().Split(' ')[0]).ToString(DateFormat);
											else
												strDupValue[i] = "";

											break;
										case "time":
											strDupValue[i] = ((ExtendedTimePicker)forValue).NullableTime.ToString();
											break;
										default:
											var txtBox = (ExtendedMaterialTextField)forValue;
											strDupValue[i] = commfns.RemoveEmptyDecimalValue(txtBox.Text);

											break;
									}
									break;

								case "TextBoxMultiLine":
									var largetxt = (ExtendedEditor)forValue;
									strDupValue[i] = commfns.TrimValue(largetxt.Text);
									break;
								case "CheckBoxList":
								case "MS-DropDownList":
									var btn = (ExtendedButton)forValue;
									strDupValue[i] = btn.Text.Replace("Choose an Item", "");
									break;
								case "DropDownList":
									var pickDrp = (ExtendedPicker)forValue;
									if (pickDrp.SelectedIndex >= 0)
										strDupValue[i] = pickDrp.Items[pickDrp.SelectedIndex];
									else
										strDupValue[i] = "";
									break;
								case "CheckBox":
									var chk = (ExtendedMaterialSwitch)forValue;
									strDupValue[i] = chk.IsActivated ? "Yes" : "No";
									break;
								case "RadioButtonList":
									var rdbtn = (BindableRadioGroup)forValue;
									if (rdbtn.SelectedIndex > -1)
										strDupValue[i] = rdbtn.Items[rdbtn.SelectedIndex].Text;
									else
										strDupValue[i] = "";
									break;
								case "File":
								case "Image":
								case "Signature":
									var lblFile = (ExtendedMaterialLabel)forValue;
									strDupValue[i] = lblFile.Text;
									break;
							}


							// "in" and "not in", in any case, go to the contains builder and every
							// other operator goes to the plain comparison builder. Passing
							// strDupValue tells the builder to compare against the other field
							// rather than the literal.
							if (strOperator[i].ToString().ToLower() == "in" || strOperator[i].ToString().ToLower() == "not in")
							{
								strExpETF += cflowfns.BuildContainsConditionString(strParseField, strValue, strFieldDatatype, strOperator, strOpenBrackets, strCloseBrackets, i, strDupValue);
							}
							else
							{
								strExpETF += cflowfns.BuildConditionString(strParseField, strValue, strFieldDatatype, strOperator, strOpenBrackets, strCloseBrackets, i, strDupValue);
							}
						}
						else if (strOperator[i].ToString().ToLower() == "in" || strOperator[i].ToString().ToLower() == "not in")
						{
							strExpETF += cflowfns.BuildContainsConditionString(strParseField, strValue, strFieldDatatype, strOperator, strOpenBrackets, strCloseBrackets, i, null);
						}
						else
						{
							strExpETF += cflowfns.BuildConditionString(strParseField, strValue, strFieldDatatype, strOperator, strOpenBrackets, strCloseBrackets, i, null);
						}
					}
					else if (strOperator[i].ToString().ToLower() == "in" || strOperator[i].ToString().ToLower() == "not in")
					{
						strExpETF += cflowfns.BuildContainsConditionString(strParseField, strValue, strFieldDatatype, strOperator, strOpenBrackets, strCloseBrackets, i, null);
					}
					else
					{
						strExpETF += cflowfns.BuildConditionString(strParseField, strValue, strFieldDatatype, strOperator, strOpenBrackets, strCloseBrackets, i, null);
					}

					// Conjunctions other than "or" or "and" add nothing between pieces. For fields
					// A and B with conjunction "and", the result is "(" + pieceA + "&&" + pieceB +
					// ")".
					if (i != strField.Length - 1)
					{
						if (strConjuction[i].ToLower() == "or")
						{
							strExpETF += "||";
						}
						else if (strConjuction[i].ToLower() == "and")
						{
							strExpETF += "&&";
						}
					}

				}
				strExpETF += ")";
				Expression e = new Expression(strExpETF);
				
				// The cast requires NCalc to return a boolean. A numeric or string result throws,
				// and the catch returns false.
				return (bool)e.Evaluate();
			}
			catch (Exception ex)
			{
				IsBusy = false;
				return false;
			}
		}
		/// <summary>
		/// Same evaluation as ExecuteConditionaMathCalc, but it takes the lists as comma-separated
		/// strings in ConditionalOperationParams. It also accepts "user", reads more field types,
		/// tolerates a missing control for most types and HTML-decodes the expression before
		/// evaluating it. Splitting on commas means no list entry may contain a comma. Every list
		/// must split into the same positions as StrField.
		/// </summary>
		public bool CheckConditionalOperation(ConditionalOperationParams param, int intRowIndex)
		{
			try
			{
				string[] strField = param.StrField.Split(',');
				string[] strField_Type = param.StrField_Type.Split(',');
				string[] strOperator = param.StrOperator.Split(',');
				string[] strValue = param.StrValue.Split(',');
				string[] strConjuction = param.StrConjuction.Split(',');
				string[] strOpenBrackets = param.StrOpenBrackets.Split(',');
				string[] strCloseBrackets = param.StrCloseBrackets.Split(',');
				string[] strParseField = new string[strField.Length];
				string strExpETF = "(";
				string[] strDupValue = new string[strField.Length];
				string[] strFieldDatatype = param.StrFieldDatatype.Split(',');
				for (int i = 0; i < strField.Length; i++)
				{
					int intTblIndex = 0;
					intTblIndex = commfns.GetTableIndexFromFieldName(strField[i]);

					// Field names shorter than three characters skip the value lookup entirely and
					// leave strParseField[i] null before it reaches the builder.
					if (strField[i].ToString().Length >= 3)
					{
						if (strField[i].ToString().Substring(0, 2).Contains("R_"))
						{
							strParseField[i] = apprControls.ApprovalStatus != null ? apprControls.ApprovalStatus.Items[apprControls.ApprovalStatus.SelectedIndex].ToString() : "";
						}
						else if (strField[i].ToString().ToLower() == "user")
						{
							// "user", in any case, compares the record's Initiator instead of a
							// control value.
							strParseField[i] = Initiator;
						}
						else
						{
							object obj = new object();
							if (intTblIndex > -1)
							{
								obj = cflowfns.FindElementByFieldInOTM(strField[i], intTblIndex, intRowIndex, AllTblControls, AllSectionControls);
							}
							else
							{
								obj = cflowfns.FindElementByField(strField[i], AllSectionControls);
							}
							switch (strField_Type[i])
							{
								case "Hidden":
								case "TextBox":

									switch (strFieldDatatype[i].ToString().ToLower())
									{
										case "date":
											var picker = (ExtendedDatePicker)obj;
											if (picker.NullableDate.HasValue)
												strParseField[i] = DateTime.Parse(picker.NullableDate.ToString().Split(' ')[0]).ToString(DateFormat);
											else
												strParseField[i] = "";
											break;
										case "time":
											strParseField[i] = ((ExtendedTimePicker)obj).NullableTime.ToString();
											break;
										default:
											var txtBox = (ExtendedMaterialTextField)obj;
											// The null-conditional reads let a missing control
											// produce a null or empty value instead of throwing.
											// The CheckBox case below has no such guard.
											strParseField[i] = commfns.RemoveEmptyDecimalValue(txtBox?.Text);

											break;
									}
									break;
								case "TextBoxMultiLine":
								case "LargeTextBox":
									var largetxt = (ExtendedEditor)obj;
									strParseField[i] = commfns.TrimValue(largetxt?.Text);
									break;
								case "CheckBoxList":
								case "MS-DropDownList":
									var btn = (ExtendedButton)obj;
									// A missing button gives null here rather than an empty
									// string.
									strParseField[i] = btn?.Text.Replace("Choose an Item", "");
									break;
								case "DropDownList":
									var pickDrp = (ExtendedPicker)obj;
									if (pickDrp?.SelectedIndex >= 0)
										strParseField[i] = pickDrp.Items[pickDrp.SelectedIndex];
									else
										strParseField[i] = "";
									break;
								case "CheckBox":
									var chkk = (ExtendedMaterialSwitch)obj;
									strParseField[i] = chkk.IsActivated ? "Yes" : "No";
									break;
								case "RadioButtonList":
									var rdbtn = (BindableRadioGroup)obj;
									if (rdbtn?.SelectedIndex > -1)
										strParseField[i] = rdbtn.Items[rdbtn.SelectedIndex].Text;
									else
										strParseField[i] = "";
									break;
								case "File":
								case "Image":
								case "Signature":
									var lblFile = (ExtendedMaterialLabel)obj;
									strParseField[i] = lblFile?.Text ?? "";
									break;
								case "URL":
									var lblURL = (ExtendedEditor)obj;
									strParseField[i] = lblURL?.Text ?? "";
									break;
								case "HTMLEditor":
									var lblHTML = (TEditorHtmlView)obj;
									// The HTML view's third child is taken as the Label holding
									// the text, so this depends on the order of that control's
									// children.
									if (lblHTML != null)
										strParseField[i] = ((Label)lblHTML.Children[2]).Text.ToString();
									else
										strParseField[i] = "";
									break;
							}
						}

					}

					if (strOperator[i] == "=")
					{
						strOperator[i] = "==";
					}

					//checking for condition between two fields
					if (strValue[i].Length > 0)
					{
						if (strValue[i].Length > 1 && strValue[i].ToLower().Substring(0, 2) == "##" && strValue[i].ToLower().Substring(strValue[i].Length - 2) == "##")
						{
							string dispname = strValue[i].Substring(2, strValue[i].Length - 4);
							object forValue = cflowfns.FindElementByFieldDispName(dispname, AllSectionControls);
							// Unlike the left-hand reads above, these casts are used without null
							// checks, so a display name that matches no control throws and the
							// result is false.
							switch (strField_Type[i])
							{
								case "Hidden":
								case "TextBox":
									switch (strFieldDatatype[i].ToString().ToLower())
									{
										case "date":
											var picker = (ExtendedDatePicker)forValue;
											if (picker.NullableDate.HasValue)
												strDupValue[i] = DateTime.Parse(picker.NullableDate.ToString().Split(' ')[0]).ToString(DateFormat);
											else
												strDupValue[i] = "";

											break;
										case "time":
											strDupValue[i] = ((ExtendedTimePicker)forValue).NullableTime.ToString();
											break;
										default:
											var txtBox = (ExtendedMaterialTextField)forValue;
											strDupValue[i] = commfns.RemoveEmptyDecimalValue(txtBox.Text);

											break;
									}
									break;
								case "TextBoxMultiLine":
								case "LargeTextBox":
									var largetxt = (ExtendedEditor)forValue;
									strDupValue[i] = commfns.TrimValue(largetxt.Text);
									break;
								case "CheckBoxList":
								case "MS-DropDownList":
									var btn = (ExtendedButton)forValue;
									strDupValue[i] = btn.Text.Replace("Choose an Item", "");
									break;
								case "DropDownList":
									var pickDrp = (ExtendedPicker)forValue;
									if (pickDrp.SelectedIndex >= 0)
										strDupValue[i] = pickDrp.Items[pickDrp.SelectedIndex];
									else
										strDupValue[i] = "";
									break;
								case "CheckBox":
									var chkk = (ExtendedMaterialSwitch)forValue;
									strDupValue[i] = chkk.IsActivated ? "Yes" : "No";
									break;
								case "RadioButtonList":
									var rdbtn = (BindableRadioGroup)forValue;
									if (rdbtn.SelectedIndex > -1)
										strDupValue[i] = rdbtn.Items[rdbtn.SelectedIndex].Text;
									else
										strDupValue[i] = "";
									break;
								case "File":
								case "Image":
								case "Signature":
									var lblFile = (ExtendedMaterialLabel)forValue;
									strDupValue[i] = lblFile.Text ?? "";
									break;
								case "URL":
									var lblURL = (ExtendedEditor)forValue;
									strDupValue[i] = lblURL.Text ?? "";
									break;
								case "HTMLEditor":
									var lblHTML = (TEditorHtmlView)forValue;
									if (lblHTML != null)
										strDupValue[i] = ((Label)lblHTML.Children[2]).Text.ToString();
									else
										strDupValue[i] = "";
									break;
							}
						}
						// As in ExecuteConditionaMathCalc, strDupValue is passed only for a ##Name##
						// value; a plain value is compared as it is.
						var dupValue = strDupValue[i] != null ? strDupValue : null;
						if (strOperator[i].ToString().ToLower() == "in" || strOperator[i].ToString().ToLower() == "not in")
						{
							strExpETF += cflowfns.BuildContainsConditionString(strParseField, strValue, strFieldDatatype, strOperator, strOpenBrackets, strCloseBrackets, i, dupValue);
						}
						else
						{
							strExpETF += cflowfns.BuildConditionString(strParseField, strValue, strFieldDatatype, strOperator, strOpenBrackets, strCloseBrackets, i, dupValue);
						}
					}
					else if (strOperator[i].ToString().ToLower() == "in" || strOperator[i].ToString().ToLower() == "not in")
					{
						strExpETF += cflowfns.BuildContainsConditionString(strParseField, strValue, strFieldDatatype, strOperator, strOpenBrackets, strCloseBrackets, i, null);
					}
					else
					{
						strExpETF += cflowfns.BuildConditionString(strParseField, strValue, strFieldDatatype, strOperator, strOpenBrackets, strCloseBrackets, i, null);
					}

					if (i != strField.Length - 1)
					{
						if (strConjuction[i].ToLower() == "or")
						{
							strExpETF += "||";
						}
						else if (strConjuction[i].ToLower() == "and")
						{
							strExpETF += "&&";
						}
					}

				}
				strExpETF += ")";
				// The expression is HTML-decoded first, so encoded entities in values or operators
				// become plain characters before NCalc parses them.
				Expression e = new Expression(commfns.HTMLDecode(strExpETF));
				return (bool)e.Evaluate();
			}
			catch (Exception ex)
			{
				IsBusy = false;
				return false;
			}
		}
		#endregion
	}
}
