/*
 * Builds the on-screen controls for a record's form sections from JSON field definitions and the
 * record's data, and updates file, image and signature widgets after an upload. Each Bind method
 * deserializes SecData into FieldDetails, makes one StackLayout per field holding a label and a
 * control chosen by Field_Type, and returns those layouts. It also registers controls in the typed
 * control lists and in AllSectionControls, which this class shares. The Set methods start from a
 * control stored by a tap handler and walk Parent.Parent to its container, then read children by
 * position, so they depend on the child order the Bind methods create. SetDetailsFormActivities
 * queues the form's startup steps on the main thread.
 */
using ZalriTix.CustomControls;
using ZalriTix.CustomControls.RadioButton;
using ZalriTix.Custom_Renderer;
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Policy;
using TEditor.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;
using ZXing.QrCode;
using RadioButton = ZalriTix.CustomControls.RadioButton.RadioButton;
using Stream = System.IO.Stream;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Queues the startup work and returns at once. The catch only covers the queuing call. It
        /// does not see anything thrown inside the async lambda once that lambda is running on the
        /// main thread.
        /// </summary>
        void SetDetailsFormActivities()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Each step is awaited, so the steps run strictly in this order: static
                    // activities, then lookups, then settings, then custom activities.
                    await StaticActivities();
                    // Lookups are fetched only when the form can be edited and a connection is
                    // reported. A read-only or offline form goes straight to FunctionSettings.
                    if (!IsReadonlyForm)
                    {
                        if (commfns.DoIHaveInternet())
                        {
                            await FnLookupAll();
                        }
                    }
                    await FunctionSettings();

                    await LoadCustomActivities();
                });

            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// SecData is expected to be a JSON array of field definitions. recData is indexed at [0],
        /// so it must be an array-like token whose first element holds the record's values keyed by
        /// field name. Returns one layout per field that is built without an exception, in the
        /// order the fields are defined. If the outer step fails, IsBusy is cleared and whatever
        /// has been built so far is returned.
        /// </summary>
        public List<StackLayout> BindTwoColSections(JToken SecData, JToken recData)
        {
            List<StackLayout> ParentContent = new List<StackLayout>();
            try
            {

                var TableFields = new List<Models.FieldDetails>();
                // NullValueHandling.Ignore skips JSON nulls while deserializing, so FieldDetails
                // properties keep their default values instead of being set to null.
                TableFields = JsonConvert.DeserializeObject<List<Models.FieldDetails>>(SecData.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                if (TableFields != null && TableFields.Count > 0)
                {
                    for (int i = 0; i < TableFields.Count; i++)
                    {
                        // Each field has its own try. A field that throws is dropped and the loop
                        // moves on to the next field.
                        try
                        {
                            Models.FieldDetails tablefield = TableFields[i];
                            // A field with no name is skipped, because the name is the key used to
                            // read its value from recData[0].
                            if (tablefield.Field_Name != null && tablefield.Field_Name.Length > 0)
                            {
                                bool isEditable = false;
                                // Is_Enable is read only when the whole form is editable. Any
                                // value other than "yes" (any case) leaves the field editable.
                                if (!IsReadonlyForm)
                                {
                                    isEditable = !(tablefield.Is_Enable.ToLower().Equals("yes"));
                                }

                                var validvalues = tablefield.Valid_Values.Split('~');
                                var editvalue = recData[0][tablefield.Field_Name].ToString().Split('~');
                                // If recData[0] has no property with this name, the indexer yields
                                // null and ToString throws. The per-field catch then drops this
                                // field entirely.
                                var fieldValue = recData[0][tablefield.Field_Name].ToString();

                                StackLayout mainLayout = new StackLayout()
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Start,
                                    Margin = new Thickness(10)
                                };
                                // The label is added first, so the field's control always ends up
                                // after it in mainLayout.
                                mainLayout.Children.Add(cflowfns.CreateFieldLabel(tablefield, "column"));
                                // Field_Type is matched in lower case. A type not listed here,
                                // such as "image" in this two-column builder, still produces a
                                // layout that holds only the label.
                                switch (tablefield.Field_Type.ToLower())
                                {
                                    // A textbox is split further by Data_Type. "date" gives a date
                                    // picker formatted with DateFormat, "time" gives a time
                                    // picker, and any other value gives a plain text box.
                                    case "textbox":
                                        if (tablefield.Data_Type.ToLower() == "date")
                                        {
                                            // The control lists are passed by ref, so the factory
                                            // can add to them or replace them. Both the
                                            // type-specific list and AllSectionControls are shared
                                            // across all sections of the form.
                                            mainLayout.Children.Add(cflowfns.CreateDatePickerControl(tablefield, ref dtPickerCntl, ref AllSectionControls, DateFormat, isEditable, fieldValue));
                                        }
                                        else if (tablefield.Data_Type.ToLower() == "time")
                                        {
                                            mainLayout.Children.Add(cflowfns.CreateTimePickerControl(tablefield, ref timePickerCntl, ref AllSectionControls, isEditable, fieldValue));
                                        }
                                        else
                                        {
                                            mainLayout.Children.Add(cflowfns.CreateTextboxControl(tablefield, ref txtCntl, ref AllSectionControls, isEditable, fieldValue));
                                        }
                                        break;
                                    case "textboxmultiline":
                                        mainLayout.Children.Add(cflowfns.CreateMultilineTextboxControl(tablefield, ref editorCntl, ref AllSectionControls, isEditable, fieldValue));
                                        break;
                                    case "dropdownlist":
                                        mainLayout.Children.Add(cflowfns.CreateDropdownControl(tablefield, ref pickerCntl, ref AllSectionControls, isEditable, fieldValue));
                                        break;
                                    case "checkbox":
                                        mainLayout.Children.Add(cflowfns.CreateCheckboxControl(tablefield, ref checkboxCntl, ref AllSectionControls, isEditable, fieldValue));
                                        break;
                                    // Both multi-select kinds use the same factory and the same
                                    // multiSelectPickerCntl list.
                                    case "ms-dropdownlist":
                                    case "checkboxlist":
                                        mainLayout.Children.Add(cflowfns.CreateMultiCheckboxControl(tablefield, ref multiSelectPickerCntl, ref AllSectionControls, isEditable, fieldValue));
                                        break;
                                    case "radiobuttonlist":
                                        mainLayout.Children.Add(cflowfns.CreateRadioButtonControl(tablefield, ref radioButtonCntl, ref AllSectionControls, isEditable, fieldValue));
                                        break;
                                    case "file":
                                        // File fields are built by this class's own
                                        // CreateFileFieldControl rather than by cflowfns.
                                        mainLayout.Children.Add(CreateFileFieldControl(tablefield, ref fileCntl, ref AllSectionControls, isEditable, fieldValue));
                                        break;
                                    case "url":
                                        // URL fields receive the value before the lists and are
                                        // registered in editorCntl, the same list that multiline
                                        // text boxes use.
                                        mainLayout.Children.Add(cflowfns.CreateURLControl(tablefield, fieldValue, ref editorCntl, ref AllSectionControls));
                                        break;
                                    case "signature":
                                        mainLayout.Children.Add(CreateSignatureControl(tablefield, fieldValue, ref signCntl, ref AllSectionControls));
                                        break;
                                }
                                // This call sits inside the per-field try, so a field whose
                                // control creation throws never reaches ParentContent.
                                ParentContent.Add(mainLayout);
                            }
                        }
                        catch (Exception exx)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
            return ParentContent;
        }
        /// <summary>
        /// Runs after a file upload. UploadedFileFieldDetails is a "~"-separated string, and
        /// UploadFielFieldControl must be the tapped control inside the file widget. Its
        /// grandparent is expected to hold two ExtendedMaterialLabels at [0] and [1] and a
        /// StackLayout at [2]. Any mismatch in that layout, or a value with fewer than two parts,
        /// ends the method silently in the empty catch. This can happen after some of the
        /// assignments below have already been made.
        /// </summary>
        public void SetUploadedFielFieldDetails()
        {
            try
            {
                if (UploadedFileFieldDetails != null)
                {
                    string[] split = UploadedFileFieldDetails.Split('~');
                    StackLayout parent = (StackLayout)UploadFielFieldControl.Parent.Parent;
                    ExtendedMaterialLabel uploaded_lbl = parent.Children[0] as ExtendedMaterialLabel;
                    ExtendedMaterialLabel field_lbl = parent.Children[1] as ExtendedMaterialLabel;
                    // For "a~b~1", the visible label shows "b", while the second label keeps the
                    // whole "a~b~1" string.
                    uploaded_lbl.Text = split[1];
                    field_lbl.Text = UploadedFileFieldDetails;
                    StackLayout grid = (StackLayout)parent.Children[2];
                    Label downloadIcon = (Label)grid.Children[1];
                    ((Label)grid.Children[2]).IsVisible = true;
                    downloadIcon.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Runs after an image upload and walks up from UploadImageFieldControl, which the upload
        /// tap handler in BindOneColSections sets to the upload icon. The icon's parent is the icon
        /// StackLayout, and that layout's parent is the row holding the preview at [0], the icons
        /// at [1] and the hidden value label at [2].
        /// </summary>
        public void SetImageFieldDetails()
        {
            try
            {
                if (UploadedImageFieldDetails != null)
                {
                    string[] split = UploadedImageFieldDetails.Split('~');
                    StackLayout parent = (StackLayout)UploadImageFieldControl.Parent.Parent;
                    Image setImageControl = parent.Children[0] as Image;
                    string fileUrl = "";
                    // The third "~" part decides the image source. If it is "1", the first part is
                    // used as the complete image address. Otherwise the address is built under the
                    // resized folder. For example, "p.jpg~x~0" with S3Path "S" and Client "c "
                    // becomes "S/uploadedfiles/c/resized/p.jpg". A value with fewer than three
                    // parts throws here, and the empty catch swallows it.
                    if (split[2].ToString() == "1")
                    {
                        fileUrl = split[0];
                    }
                    else
                    {
                        // If Appconfig is null, the ?. yields null, and string concatenation
                        // treats it as empty, so the address begins with "/uploadedfiles/".
                        fileUrl = App.Appconfig?.S3Path + "/uploadedfiles/" + Client.Trim() + "/resized/" + split[0];
                    }
                    setImageControl.Source = fileUrl;
                    StackLayout grid = (StackLayout)parent.Children[1];
                    Image downloadIcon = (Image)grid.Children[1];
                    ((Image)grid.Children[0]).IsVisible = true;
                    downloadIcon.IsVisible = true;
                    ExtendedMaterialLabel img_lbl = parent.Children[2] as ExtendedMaterialLabel;
                    // The hidden label's Text holds the field's stored value. The same label
                    // object is in fileCntl and AllSectionControls, so whatever reads those lists
                    // sees the new string.
                    img_lbl.Text = UploadedImageFieldDetails;

                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Walks up from UploadSignFieldControl in the same way. It expects an Image at [0], a
        /// StackLayout whose [1] child is a Label, and an ExtendedMaterialLabel at [2]. Null input
        /// does nothing, and a layout mismatch is swallowed.
        /// </summary>
        public void SetSignFieldDetails(string SignFieldDetails)
        {
            try
            {
                if (SignFieldDetails != null)
                {
                    StackLayout parent = (StackLayout)UploadSignFieldControl.Parent.Parent;
                    Image setImageControl = parent.Children[0] as Image;

                    // Unlike images, signatures are read straight from the client folder, with no
                    // "resized" segment.
                    string strImageURL = App.Appconfig?.S3Path + "/uploadedfiles/" + Client.Trim() + "/" + SignFieldDetails;
                    // FromStream takes a factory, so GetStreamFromUrl is called only when the
                    // Image actually loads its source, not at this point.
                    setImageControl.Source = ImageSource.FromStream(() => commfns.GetStreamFromUrl(strImageURL));
                    StackLayout grid = (StackLayout)parent.Children[1];
                    Label deleteIcon = (Label)grid.Children[1];
                    deleteIcon.IsVisible = true;
                    ExtendedMaterialLabel sign_lbl = parent.Children[2] as ExtendedMaterialLabel;
                    sign_lbl.Text = SignFieldDetails;

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Works like BindTwoColSections with two differences. It accepts a null recData, in which
        /// case every control receives a null value. It also builds "image" fields itself, which
        /// the two-column builder does not handle.
        /// </summary>
        public List<StackLayout> BindOneColSections(JToken SecData, JToken recData)
        {
            List<StackLayout> ParentContent = new List<StackLayout>();
            try
            {

                List<Models.FieldDetails> List_ColumnDetails;
                List_ColumnDetails = JsonConvert.DeserializeObject<List<Models.FieldDetails>>(SecData.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                if (List_ColumnDetails != null && List_ColumnDetails.Count > 0)
                {
                    for (int i = 0; i < List_ColumnDetails.Count; i++)
                    {
                        try
                        {

                            Models.FieldDetails tablefield = List_ColumnDetails[i];
                            // A null Field_Name makes ?.Length null, and null > 0 is false, so the
                            // field is skipped without throwing.
                            if ((tablefield.Field_Name?.Length > 0))
                            {
                                

                                bool isEditable = false;
                                // Uses the same Is_Enable rule as the two-column builder.
                                if (!IsReadonlyForm)
                                {

                                    isEditable = !(tablefield.Is_Enable.ToLower().Equals("yes"));

                                }
                                var validvalues = tablefield.Valid_Values.Split('~');
                                var editvalue = recData != null ? recData[0][tablefield.Field_Name].ToString().Split('~') : null;
                                // With a null recData, fieldValue is null. A non-null record that
                                // lacks this field still throws on ToString, and the field is
                                // dropped.
                                var fieldValue = recData != null ? recData[0][tablefield.Field_Name].ToString() : null;

                                StackLayout mainLayout = new StackLayout()
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Start,
                                    Margin = new Thickness(10)
                                };
                                mainLayout.Children.Add(cflowfns.CreateFieldLabel(tablefield, "column"));

                                switch (tablefield.Field_Type.ToLower())
                                {
                                    case "textbox":
                                        if (tablefield.Data_Type.ToLower() == "date")
                                        {
                                            mainLayout.Children.Add(cflowfns.CreateDatePickerControl(tablefield, ref dtPickerCntl, ref AllSectionControls, DateFormat, isEditable, fieldValue));
                                        }
                                        else if (tablefield.Data_Type.ToLower() == "time")
                                        {
                                            mainLayout.Children.Add(cflowfns.CreateTimePickerControl(tablefield, ref timePickerCntl, ref AllSectionControls, isEditable, fieldValue));
                                        }
                                        else
                                        {
                                            mainLayout.Children.Add(cflowfns.CreateTextboxControl(tablefield, ref txtCntl, ref AllSectionControls, isEditable, fieldValue));
                                        }
                                        break;
                                    case "textboxmultiline":
                                        mainLayout.Children.Add(cflowfns.CreateMultilineTextboxControl(tablefield, ref editorCntl, ref AllSectionControls, isEditable, fieldValue));
                                        break;
                                    case "dropdownlist":
                                        mainLayout.Children.Add(cflowfns.CreateDropdownControl(tablefield, ref pickerCntl, ref AllSectionControls, isEditable, fieldValue));
                                        break;
                                    case "checkbox":
                                        mainLayout.Children.Add(cflowfns.CreateCheckboxControl(tablefield, ref checkboxCntl, ref AllSectionControls, isEditable, fieldValue));
                                        break;
                                    case "ms-dropdownlist":
                                    case "checkboxlist":
                                        mainLayout.Children.Add(cflowfns.CreateMultiCheckboxControl(tablefield, ref multiSelectPickerCntl, ref AllSectionControls, isEditable, fieldValue));
                                        break;
                                    case "radiobuttonlist":
                                        mainLayout.Children.Add(cflowfns.CreateRadioButtonControl(tablefield, ref radioButtonCntl, ref AllSectionControls, isEditable, fieldValue));
                                        break;
                                    case "file":
                                        mainLayout.Children.Add(CreateFileFieldControl(tablefield, ref fileCntl, ref AllSectionControls, isEditable, fieldValue));
                                        break;
                                    // An image field is built from a hidden ExtendedMaterialLabel
                                    // that carries the value, a preview Image, and delete,
                                    // download and upload icons. The child order of these pieces
                                    // is what SetImageFieldDetails relies on.
                                    case "image":
                                        // This label is never shown. It is the control other code
                                        // finds in fileCntl and AllSectionControls, and its Text
                                        // is the field's value.
                                        ExtendedMaterialLabel img_Cntl = new ExtendedMaterialLabel()
                                        {
                                            FieldID = tablefield.Field_ID,
                                            FieldName = tablefield.Field_Name,
                                            FieldDispName = tablefield.Display_Name,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            Text = fieldValue,
                                            IsVisible = false,
                                            IsValid = true,
                                            IsRequired = tablefield.Mandatory.ToLower().Equals("yes"),
                                            ClassId = "image",
                                            TableNo = tablefield.Table_No

                                        };
                                        // A grey placeholder picture is shown until the stored
                                        // value yields a file name.
                                        Image profile_img = new Image
                                        {
                                            HeightRequest = 150,
                                            WidthRequest = 120,
                                            Source = "default_profile.png",
                                            BackgroundColor = Color.FromHex("#F2F2F2"),
                                        };
                                        // A null value is treated as an empty string. A resized
                                        // URL is used only when the value has at least two "~"
                                        // parts and a non-empty first part. For example,
                                        // "p.jpg~q.jpg" loads ".../resized/p.jpg", while "p.jpg"
                                        // with no "~" keeps the placeholder.
                                        var imgfilename = (fieldValue ?? "").Split('~');
                                        if (imgfilename.Length > 1 && imgfilename[0] != null && imgfilename[0] != "")
                                        {
                                            var strImageURL1 = App.Appconfig?.S3Path + "/uploadedfiles/" + Client.Trim() + "/resized/" + imgfilename[0];
                                            profile_img.Source = strImageURL1;
                                        }

                                        Image deletefile = new Image { Source = "ic_delete_red.png", Margin = new Thickness(15) };
                                        deletefile.HeightRequest = 20;
                                        deletefile.WidthRequest = 20;
                                        // All three icons start hidden. Only the isEditable branch
                                        // below can show them.
                                        deletefile.IsVisible = false;

                                        Image filedownload = new Image { Source = "ic_download.png", Margin = new Thickness(15) };
                                        filedownload.HeightRequest = 20;
                                        filedownload.WidthRequest = 20;
                                        filedownload.IsVisible = false;

                                        Image fileupload = new Image { Source = "ic_upload.png", Margin = new Thickness(15) };
                                        fileupload.HeightRequest = 20;
                                        fileupload.WidthRequest = 20;

                                        fileupload.IsVisible = false;
                                        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                                        tapGestureRecognizer.NumberOfTapsRequired = 1;
                                        tapGestureRecognizer.Tapped += (s, e) =>
                                        {
                                            // The tapped icon is stored so that
                                            // SetImageFieldDetails can later walk from it to this
                                            // row. Another tap replaces it, and the stored
                                            // reference is shared by every image field on the
                                            // form.
                                            UploadImageFieldControl = (Xamarin.Forms.Image)s;


                                            // Opens the uploader modally in "image" mode, passing
                                            // this view model along with EncStatus and EncKey.
                                            _navigationService.PushModalAsync(new FileUploader(this, "image", EncStatus, EncKey));
                                        };

                                        fileupload.GestureRecognizers.Add(tapGestureRecognizer);

                                        TapGestureRecognizer filedwnTapGestureRecognizer = new TapGestureRecognizer();
                                        filedwnTapGestureRecognizer.NumberOfTapsRequired = 1;
                                        filedwnTapGestureRecognizer.Tapped += ImageFileFieldDownload_Tapped;

                                        filedownload.GestureRecognizers.Add(filedwnTapGestureRecognizer);

                                        TapGestureRecognizer deletefileGestureRecognizer = new TapGestureRecognizer();
                                        deletefileGestureRecognizer.NumberOfTapsRequired = 1;
                                        deletefileGestureRecognizer.Tapped += DeleteImageInField_Tapped;

                                        deletefile.GestureRecognizers.Add(deletefileGestureRecognizer);

                                        // On an editable form, upload and download are always
                                        // shown. Delete is shown only when the value has a "~"
                                        // part, so an empty value, which splits to a single
                                        // element, leaves it hidden.
                                        if (isEditable)
                                        {
                                            deletefile.IsVisible=imgfilename.Length > 1;
                                            fileupload.IsVisible = true;
                                            filedownload.IsVisible = true;
                                        }

                                        // The order delete, download, upload gives the positions
                                        // [0] and [1] that SetImageFieldDetails makes visible.
                                        StackLayout grid = new StackLayout
                                        {
                                            Children =
                                               {
                                                  deletefile,
                                                  filedownload,
                                                  fileupload,
                                               }
                                        };

                                        // The order preview, icons, hidden label gives the
                                        // positions [0], [1] and [2] that SetImageFieldDetails
                                        // reads.
                                        StackLayout msgdel = new StackLayout
                                        {
                                            Children =
                                               {
                                                   profile_img,
                                                   grid,
                                                   img_Cntl
                                               },
                                            Orientation = StackOrientation.Horizontal,
                                            HorizontalOptions = LayoutOptions.Center
                                        };
                                        mainLayout.Children.Add(msgdel);

                                        // Image fields share the fileCntl list with file fields.
                                        fileCntl.Add(img_Cntl);
                                        AllSectionControls.Add(img_Cntl);

                                        break;
                                    case "url":
                                        mainLayout.Children.Add(cflowfns.CreateURLControl(tablefield, fieldValue, ref editorCntl, ref AllSectionControls));
                                        break;
                                    case "signature":
                                        mainLayout.Children.Add(CreateSignatureControl(tablefield, fieldValue, ref signCntl, ref AllSectionControls));
                                        break;
                                }
                                ParentContent.Add(mainLayout);
                            }
                        }
                        catch (Exception exx)
                        {

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
            return ParentContent;
        }
        /// <summary>
        /// Builds large text and HTML editor fields. Unlike the other builders, it has no per-field
        /// try and no Field_Name check. The first field that throws, for example because recData is
        /// null or lacks the field, ends the loop, and only the layouts made before it are
        /// returned.
        /// </summary>
        public List<StackLayout> BindLargeTextBoxSections(JToken SecData, JToken recData)
        {
            List<StackLayout> ParentContent = new List<StackLayout>();
            try
            {


                var AllFields = new List<Models.FieldDetails>();
                AllFields = JsonConvert.DeserializeObject<List<Models.FieldDetails>>(SecData.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                if (AllFields != null && AllFields.Count > 0)
                {
                    for (int i = 0; i < AllFields.Count; i++)
                    {
                        Models.FieldDetails tablefield = AllFields[i];
                        bool isEditable = false;
                        if (!IsReadonlyForm)
                        {

                            isEditable = !(tablefield.Is_Enable.ToLower().Equals("yes"));

                        }
                        var validvalues = tablefield.Valid_Values.Split('~');
                        // Here the value is kept as one unsplit string and passed directly to the
                        // controls.
                        var editvalue = recData[0][tablefield.Field_Name].ToString();

                        StackLayout mainLayout = new StackLayout()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            Margin = new Thickness(10)
                        };
                        mainLayout.Children.Add(cflowfns.CreateFieldLabel(tablefield, "column"));

                        // Field types other than the two below still produce a layout that holds
                        // only the label.
                        switch (tablefield.Field_Type.ToLower())
                        {
                            case "largetextbox":
                                // A large text box reuses the multiline factory, so it is
                                // registered in editorCntl.
                                mainLayout.Children.Add(cflowfns.CreateMultilineTextboxControl(tablefield, ref editorCntl, ref AllSectionControls, isEditable, editvalue));
                                break;
                            case "htmleditor":
                                // The HTML editor starts with the stored value. It is hidden only
                                // when Visible equals "2" in any case, so a null Visible leaves it
                                // shown. It is registered in HTMLEditorCntl and
                                // AllSectionControls.
                                var htmlEditor = new TEditorHtmlView(editvalue)
                                {
                                    FieldID = tablefield.Field_ID,
                                    FieldName = tablefield.Field_Name,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.CenterAndExpand,
                                    IsEnabled = isEditable,
                                    IsRequired = tablefield.Mandatory.ToLower().Equals("yes"),
                                    TableNo = tablefield.Table_No,
                                    IsVisible = (tablefield.Visible == null ? null : tablefield.Visible.ToLower()) != "2"
                                };
                                mainLayout.Children.Add(htmlEditor);
                                HTMLEditorCntl.Add(htmlEditor);
                                AllSectionControls.Add(htmlEditor);
                                break;
                        }
                        ParentContent.Add(mainLayout);
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
            return ParentContent;
        }
    }
}
