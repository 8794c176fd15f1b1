/*
 * Builds the Xamarin.Forms layouts for one section of a record-details form from a JSON array of
 * field definitions. Each builder deserializes the section into FieldDetails objects, picks a
 * control for each field by its Field_Type and returns StackLayouts for the caller to place.
 * Controls are also appended to collections shared across the view model, such as
 * AllSectionControls, fileCntl and HTMLEditorCntl, or to per-type lists handed by ref to the
 * cflowfns helpers, so later code that reads those collections sees every control built here. The
 * one-to-many builder instead binds a RepeaterView to one of eight row collections picked by otmID
 * and records the row controls in tblControls and AllTblControls. Errors do not propagate: the
 * section-level catch clears IsBusy and returns whatever layouts were built before the failure.
 */
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using MultiSelectionPickerLibrary;
using ZalriTix.Custom_Renderer;
using System.Net.Http;
using System.Net.Http.Headers;
using ZalriTix.CustomControls;
using Xamarin.Forms.Internals;
using TEditor;
using XF.Material.Forms.UI.Dialogs.Configurations;
using HtmlAgilityPack;
using System.Collections.Concurrent;
using XF.Material.Forms;
using XF.Material.Forms.UI;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns one vertical StackLayout per usable field, each holding the field label followed
        /// by its input control. Two catch levels apply: a field whose processing throws is dropped
        /// and the loop moves on to the next one, while a failure outside the loop, such as SecData
        /// not deserializing into a field list, returns an empty list.
        /// </summary>
        public List<StackLayout> CreateOneColSections(JToken SecData)
        {
            List<StackLayout> _SectionsCntls = new List<StackLayout>();
            try
            {
                List<FieldDetails> SectFlds = new List<FieldDetails>();
                // NullValueHandling.Ignore skips JSON nulls, so a property that is null in the
                // data keeps the value it had after FieldDetails was constructed instead of being
                // overwritten.
                SectFlds = JsonConvert.DeserializeObject<List<FieldDetails>>(SecData.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                if (SectFlds != null && SectFlds.Count > 0)
                {
                    for (int i = 0; i < SectFlds.Count; i++)
                    {
                        try
                        {
                            FieldDetails fld = SectFlds[i];
                            // Fields with a null or empty Field_Name produce no layout at all, not
                            // even a label.
                            if (fld.Field_Name?.Length > 0)
                            {
                                _ = fld.Valid_Values.Split('~');
                                _ = fld.Default_Values.Split('~');
                                // Any value other than "yes" in any letter case leaves the field
                                // editable. It is passed on only to the file control; the other
                                // builders read the field themselves.
                                bool isEditable = !fld.Is_Enable.ToLower().Equals("yes");
                                StackLayout stackLayout = new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Start,
                                    Margin = new Thickness(10, 10)
                                };

                                // The label goes in first, so each field block reads label then
                                // control from top to bottom.
                                stackLayout.Children.Add(cflowfns.CreateFieldLabel(fld, "column"));
                                // Field_Type is lowercased, so "TextBox" and "textbox" select the
                                // same case. An unrecognised type matches nothing, and its layout
                                // is still added holding only the label.
                                switch (fld.Field_Type.ToLower())
                                {
                                    case "textbox":
                                        // Inside the textbox case, Data_Type decides between a
                                        // date picker, a time picker and a plain text entry, again
                                        // without regard to letter case.
                                        if (fld.Data_Type.ToLower() == "date")
                                        {
                                            // The date picker is the only control built here that
                                            // also receives DateFormat.
                                            stackLayout.Children.Add(cflowfns.CreateDatePickerControl(fld, ref dtPickerCntl, ref AllSectionControls, DateFormat));
                                        }
                                        else if (fld.Data_Type.ToLower() == "time")
                                        {
                                            stackLayout.Children.Add(cflowfns.CreateTimePickerControl(fld, ref timePickerCntl, ref AllSectionControls));
                                        }
                                        else
                                        {
                                            stackLayout.Children.Add(cflowfns.CreateTextboxControl(fld, ref txtCntl, ref AllSectionControls));
                                        }
                                        break;
                                    case "textboxmultiline":
                                        stackLayout.Children.Add(cflowfns.CreateMultilineTextboxControl(fld, ref editorCntl, ref AllSectionControls));
                                        break;
                                    case "dropdownlist":
                                        stackLayout.Children.Add(cflowfns.CreateDropdownControl(fld, ref pickerCntl, ref AllSectionControls));
                                        break;
                                    case "checkbox":
                                        stackLayout.Children.Add(cflowfns.CreateCheckboxControl(fld, ref checkboxCntl, ref AllSectionControls));
                                        break;
                                    // "ms-dropdownlist" and "checkboxlist" produce the same
                                    // multi-select control and feed the same multiSelectPickerCntl
                                    // list.
                                    case "ms-dropdownlist":
                                    case "checkboxlist":
                                        stackLayout.Children.Add(cflowfns.CreateMultiCheckboxControl(fld, ref multiSelectPickerCntl, ref AllSectionControls));
                                        break;
                                    case "radiobuttonlist":
                                        stackLayout.Children.Add(cflowfns.CreateRadioButtonControl(fld, ref radioButtonCntl, ref AllSectionControls));
                                        break;
                                    case "file":
                                        // File fields are built by this class's own
                                        // CreateFileFieldControl rather than by cflowfns, and it
                                        // is the only builder that is given isEditable.
                                        stackLayout.Children.Add(CreateFileFieldControl(fld, ref fileCntl, ref AllSectionControls, isEditable));
                                        break;
                                    case "image":
                                        // Holds the image field's identity and stored value
                                        // (Default_Values) in a hidden label. This label, not the
                                        // picture, is what gets registered in fileCntl and
                                        // AllSectionControls, so code that walks those lists reads
                                        // the value from its Text. IsRequired is true only when
                                        // Mandatory is "yes" in any letter case.
                                        ExtendedMaterialLabel txtImg = new ExtendedMaterialLabel
                                        {
                                            FieldID = fld.Field_ID,
                                            FieldName = fld.Field_Name,
                                            FieldDispName = fld.Display_Name,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            Text = fld.Default_Values,
                                            IsVisible = false,
                                            IsValid = true,
                                            IsRequired = fld.Mandatory.ToLower().Equals("yes"),
                                            ClassId = "image",
                                            TableNo = fld.Table_No
                                        };
                                        // The picture starts as a placeholder. Nothing in this
                                        // method loads the stored value into it.
                                        Image imgctl = new Image { HeightRequest = 150, WidthRequest = 120, Source = "default_profile.png", BackgroundColor = Color.FromHex("#F2F2F2") };
                                        Image deleteImg = new Image { Source = "ic_delete_red.png", HeightRequest = 20, WidthRequest = 20, IsVisible = false, Margin = new Thickness(15) };
                                        Image downloadImg = new Image
                                        {
                                            Source = "ic_download.png",
                                            HeightRequest = 20,
                                            WidthRequest = 20,
                                            IsVisible = false,
                                            Margin = new Thickness(15)
                                        };
                                        Image uploadImg = new Image
                                        {
                                            Source = "ic_upload.png",
                                            HeightRequest = 20,
                                            WidthRequest = 20,
                                            Margin = new Thickness(15)
                                        };
                                        TapGestureRecognizer uploadImageControl = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                                        // The sender is the upload icon itself, so
                                        // UploadImageFieldControl records which icon opened the
                                        // uploader. The modal receives this view model together
                                        // with EncStatus and EncKey. The push is fired without
                                        // being awaited.
                                        uploadImageControl.Tapped += (s, e) =>
                                        {
                                            UploadImageFieldControl = (Image)s;
                                            _ = _navigationService.PushModalAsync(new FileUploader(this, "image", EncStatus, EncKey));
                                        };
                                        uploadImg.GestureRecognizers.Add(uploadImageControl);

                                        TapGestureRecognizer downloadImageControl = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                                        // Download and delete taps go to shared handlers, which
                                        // receive the tapped icon as sender.
                                        downloadImageControl.Tapped += ImageFileFieldDownload_Tapped;
                                        downloadImg.GestureRecognizers.Add(downloadImageControl);

                                        TapGestureRecognizer deleteImageControl = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                                        deleteImageControl.Tapped += DeleteImageInField_Tapped;
                                        deleteImg.GestureRecognizers.Add(deleteImageControl);

                                        // A locked field (Is_Enable "yes") hides all three action
                                        // icons. Any other value shows upload, download and delete.
                                        if (fld.Is_Enable.ToLower().Equals("yes"))
                                        {
                                            downloadImg.IsVisible = uploadImg.IsVisible = false;
                                            deleteImg.IsVisible = false;
                                        }
                                        else
                                        {
                                            downloadImg.IsVisible = uploadImg.IsVisible = true;
                                            deleteImg.IsVisible = true;
                                        }

                                        // A StackLayout defaults to vertical orientation, so the
                                        // three icons stack top to bottom in the order delete,
                                        // download, upload, beside the picture.
                                        StackLayout horz = new StackLayout();
                                        horz.Children.Add(deleteImg);
                                        horz.Children.Add(downloadImg);
                                        horz.Children.Add(uploadImg);
                                        StackLayout addImgControl = horz;
                                        // A Visible value of "2" hides the whole image row. Any
                                        // other value, or a null, keeps it shown, because
                                        // null?.ToLower() gives null and null != "2" is true.
                                        StackLayout stackLayout1 = new StackLayout
                                        {
                                            IsVisible = fld.Visible?.ToLower() != "2",
                                            Orientation = StackOrientation.Horizontal,
                                            HorizontalOptions = LayoutOptions.Center
                                        };
                                        stackLayout1.Children.Add(imgctl);
                                        stackLayout1.Children.Add(addImgControl);
                                        // The hidden label sits inside the row so it stays in the
                                        // visual tree alongside the picture it belongs to.
                                        stackLayout1.Children.Add(txtImg);
                                        stackLayout.Children.Add(stackLayout1);
                                        // Both lists get the data-holding label for this field.
                                        fileCntl.Add(txtImg);
                                        AllSectionControls.Add(txtImg);
                                        break;
                                    case "url":
                                        // URL controls are registered in editorCntl, the same list
                                        // that holds multiline textboxes, so code reading
                                        // editorCntl sees both kinds.
                                        stackLayout.Children.Add(cflowfns.CreateURLControl(fld, fld.Default_Values, ref editorCntl, ref AllSectionControls));
                                        break;
                                    case "signature":
                                        // Signature controls are built by this class's own method
                                        // and collected in signCntl.
                                        stackLayout.Children.Add(CreateSignatureControl(fld, fld.Default_Values, ref signCntl, ref AllSectionControls));
                                        break;
                                }

                                // Each field adds its layout here, including label-only layouts
                                // for unmatched types.
                                _SectionsCntls.Add(stackLayout);
                            }
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Reached when deserialization or anything outside the per-field catch fails.
                // Layouts added before the failure are still returned.
                IsBusy = false;
            }

            return _SectionsCntls;
        }

        /// <summary>
        /// Builds layouts for large-text sections and handles only the "largetextbox" and
        /// "htmleditor" types. Any other type yields a label-only layout. Unlike the one-column
        /// builder there is no per-field catch and no Field_Name check, so the first field that
        /// throws ends the loop, and the layouts built up to that point are returned.
        /// </summary>
        public List<StackLayout> CreateLargeTextBoxSections(JToken SecData)
        {
            List<StackLayout> _SectionsCntls = new List<StackLayout>();
            try
            {
                List<FieldDetails> SectFlds = new List<FieldDetails>();
                SectFlds = JsonConvert.DeserializeObject<List<FieldDetails>>(SecData.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                if (SectFlds != null && SectFlds.Count > 0)
                {
                    for (int i = 0; i < SectFlds.Count; i++)
                    {
                        FieldDetails fld = SectFlds[i];
                        _ = fld.Valid_Values.Split('~');
                        // The stored value becomes the initial HTML of the editor.
                        string fldValue = fld.Default_Values;
                        StackLayout stackLayout = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            Margin = new Thickness(10, 10)
                        };

                        stackLayout.Children.Add(cflowfns.CreateFieldLabel(fld, "column"));
                        switch (fld.Field_Type.ToLower())
                        {
                            case "largetextbox":
                                // A large textbox reuses the multiline editor control and goes
                                // into the same editorCntl list.
                                stackLayout.Children.Add(cflowfns.CreateMultilineTextboxControl(fld, ref editorCntl, ref AllSectionControls));
                                break;
                            case "htmleditor":
                                // Builds the HTML editor from the stored markup. It follows the
                                // same rule as the image row: hidden only when Visible is "2".
                                TEditorHtmlView controlHTMLG = new TEditorHtmlView(fldValue)
                                {
                                    FieldID = fld.Field_ID,
                                    FieldName = fld.Field_Name,
                                    FieldDispName = fld.Display_Name,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.CenterAndExpand,
                                    IsVisible = fld.Visible?.ToLower() != "2",
                                    TableNo = fld.Table_No
                                };

                                // editorHTMLG is the same object as controlHTMLG, so the layout
                                // and both lists all share one editor instance.
                                TEditorHtmlView editorHTMLG = controlHTMLG;
                                stackLayout.Children.Add(editorHTMLG);
                                // HTMLEditorCntl and AllSectionControls both get the editor, so it
                                // can be found through either list.
                                HTMLEditorCntl.Add(editorHTMLG);
                                AllSectionControls.Add(editorHTMLG);
                                break;
                        }

                        _SectionsCntls.Add(stackLayout);
                    }
                }
            }
            catch (Exception)
            {
                IsBusy = false;
            }
            return _SectionsCntls;
        }

        /// <summary>
        /// Builds a one-to-many table section: a RepeaterView whose rows all use the field
        /// definitions in SecData, followed by an Add New button and a footer, all wrapped in a
        /// single StackLayout. The repeater stores strSecName in StyleId, otmID as text in ClassId
        /// and intSecIndex in Index. The method returns at most one layout, and returns an empty
        /// list when there are no fields.
        /// </summary>
        public List<StackLayout> CreateOTMSections(JToken SecData, int otmID, string strSecName, int intSecIndex)
        {
            List<StackLayout> _SectionsCntls = new List<StackLayout>();
            try
            {
                List<OTMControls> otmCntlList = new List<OTMControls>();
                List<List<object>> tblRows = new List<List<object>>();
                List<FieldDetails> rowFields = new List<FieldDetails>();
                rowFields = JsonConvert.DeserializeObject<List<FieldDetails>>(SecData.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                // A seed row with Row_ID "0" and Table_Name "Tbl1" carries the field definitions.
                // Each call appends one such row to the collection picked below, so calling the
                // method twice for the same otmID leaves two rows in it.
                OTMTableRowDetails tblRow = new OTMTableRowDetails() { RowFields = rowFields, Table_Name = "Tbl1", Row_ID = "0" };
                // When deserialization yields null, Count throws and the outer catch ends the call
                // with an empty list.
                if (rowFields.Count > 0)
                {
                    RepeaterView rptTabl1 = new RepeaterView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        StyleId = strSecName,
                        ClassId = otmID.ToString(),
                        Index = intSecIndex
                    };

                    // The template runs once for each row the repeater renders. Every row is built
                    // from the captured rowFields rather than the item's own RowFields, and every
                    // row passes the same otmCntlList and tblRows instances to CreateTableContent.
                    rptTabl1.ItemTemplate = new DataTemplate(() =>
                    {
                        StackLayout MasterTable = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        StackLayout tblRow1 = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.FromHex("c7dced")
                        };

                        // The delete control is a text glyph from the FontAwesomeSolid font
                        // resource. Its visibility is read from ShowTblAddDelete when the row is
                        // created and is not bound to it.
                        MaterialLabel rowDeleteBtn = new MaterialLabel
                        {
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            Padding = new Thickness(5, 0),
                            Text = "\uF1F8",
                            FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeSolid"],
                            TextColor = Color.Red,
                            FontSize = 25,
                            IsVisible = ShowTblAddDelete
                        };
                        TapGestureRecognizer gesture = new TapGestureRecognizer();
                        // Binding CommandParameter to "." gives it the row's binding context, so
                        // the Tapped event parameter tells OnRowDelete which row item was tapped.
                        gesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                        gesture.Tapped += OnRowDelete;
                        rowDeleteBtn.GestureRecognizers.Add(gesture);
                        tblRow1.Children.Add(rowDeleteBtn);
                        StackLayout stackLayout = new StackLayout
                        {
                            Padding = 10
                        };

                        MaterialLabel rowRepeaterName = new MaterialLabel
                        {
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontSize = 18,
                            FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                        };
                        // The row title comes from the CreateRowTitle converter applied to the row
                        // item, with the repeater passed as converter parameter.
                        rowRepeaterName.SetBinding(MaterialLabel.TextProperty, new Binding(".", converter: new Converters.CreateRowTitle(), converterParameter: rptTabl1));
                        stackLayout.Children.Add(rowRepeaterName);
                        tblRow1.Children.Add(stackLayout);
                        MasterTable.Children.Add(tblRow1);
                        MasterTable.Children.Add(CreateTableContent(rowFields, otmCntlList, tblRows));
                        return new ViewCell { View = MasterTable };
                    });

                    // otmID chooses which of the eight row collections backs the repeater and
                    // which tblControls slot takes otmCntlList. For example, otmID 3 uses
                    // otm3Table and Otm3Cntls. Values outside 1 to 8 match no case, so the
                    // repeater gets no ItemsSource.
                    switch (otmID)
                    {
                        case 1:
                            otm1Table.Add(tblRow);
                            rptTabl1.ItemsSource = otm1Table;
                            tblControls.Otm1Cntls = otmCntlList;
                            break;
                        case 2:
                            otm2Table.Add(tblRow);
                            rptTabl1.ItemsSource = otm2Table;
                            tblControls.Otm2Cntls = otmCntlList;
                            break;
                        case 3:
                            otm3Table.Add(tblRow);
                            rptTabl1.ItemsSource = otm3Table;
                            tblControls.Otm3Cntls = otmCntlList;
                            break;
                        case 4:
                            otm4Table.Add(tblRow);
                            rptTabl1.ItemsSource = otm4Table;
                            tblControls.Otm4Cntls = otmCntlList;
                            break;
                        case 5:
                            otm5Table.Add(tblRow);
                            rptTabl1.ItemsSource = otm5Table;
                            tblControls.Otm5Cntls = otmCntlList;
                            break;
                        case 6:
                            otm6Table.Add(tblRow);
                            rptTabl1.ItemsSource = otm6Table;
                            tblControls.Otm6Cntls = otmCntlList;
                            break;
                        case 7:
                            otm7Table.Add(tblRow);
                            rptTabl1.ItemsSource = otm7Table;
                            tblControls.Otm7Cntls = otmCntlList;
                            break;
                        case 8:
                            otm8Table.Add(tblRow);
                            rptTabl1.ItemsSource = otm8Table;
                            tblControls.Otm8Cntls = otmCntlList;
                            break;
                    }

                    AllOTMTables.Add(rptTabl1);
                    // AllTblControls is indexed from zero, so otmID 3 stores its row list at index
                    // 2.
                    AllTblControls[otmID - 1] = tblRows;

                    // The repeater is passed as CommandParameter so OnAddNewRow can tell which
                    // table the new row belongs to.
                    Button btnAddNewRow = new MaterialButton
                    {
                        Text = "Add New",
                        WidthRequest = 100,
                        TextColor = Color.White
                    };

                    btnAddNewRow.Clicked += OnAddNewRow;
                    btnAddNewRow.CommandParameter = rptTabl1;
                    btnAddNewRow.IsVisible = ShowTblAddDelete;
                    StackLayout stack = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(40, 5, 5, 5)
                    };

                    stack.Children.Add(rptTabl1);
                    stack.Children.Add(btnAddNewRow);
                    // The footer is built from the same field definitions as the rows.
                    stack.Children.Add(CreateFooterContent(rowFields));
                    // When ShowTblAddDelete is false the whole table section is hidden, not just
                    // the add and delete controls.
                    stack.IsVisible = ShowTblAddDelete;
                    _SectionsCntls.Add(stack);
                }
            }
            catch (Exception)
            {
                // A failure anywhere in the method, including inside the switch, leaves the list
                // empty, but any row already appended to an otm collection stays there.
                IsBusy = false;
            }

            return _SectionsCntls;
        }
    }
}
