/*
 * Builds the approval panel for one record from two JSON payloads: FieldDetails gives the form
 * layout and approval steps, and RecordDetails gives the stored values. Each approval step becomes
 * a card. The step whose Current_Stage is "1" gets an editable status button group and comment
 * editor, and can also get a map that fills in later on the main thread. Those two editors are
 * kept in apprStatus, apprCmt and apprControls so other members can read what the user enters.
 * Other steps become read-only cards stacked inside a scroll view below. Table positions in both
 * payloads are found by counting rows, so the order of tables in the JSON must stay fixed.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZalriTix.CustomControls;
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.Views;
using XF.Material.Forms;
using XF.Material.Forms.UI;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

#endregion NameSpaces

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        #region Control Generate Methods

        /// <summary>
        /// Returns the outer container in every case. Children are added to it only at the very
        /// end, so if any earlier step throws, it comes back empty. The location map is the
        /// exception: it keeps updating after this method has returned.
        /// </summary>
        public StackLayout CreateAndBindApprovalDetails()
        {
            // The only view returned to the caller. It stays empty unless every lookup below
            // succeeds and the record has at least one value row.
            StackLayout stackLayoutApprovalDetails = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15)
            };

            // Any exception while parsing or building, such as a missing table, a missing column
            // or a null payload, goes to the catch below. The caller then gets the empty
            // container.
            try
            {
                // Only FieldDetails is validated. RecordDetails is parsed unchecked below, so a
                // null or malformed value there throws into the catch.
                if (FieldDetails != null && validate.ValidateJSON(FieldDetails.ToString()))
                {
                    JObject data = JObject.Parse(FieldDetails.ToString());
                    // "Table1" lists the form sections. Its row count fixes where the approval
                    // tables sit in this payload.
                    var TableStep1 = data["Table1"];
                    JObject recordData = JObject.Parse(RecordDetails.ToString());
                    // "Table2" holds the record's stored values. Only its first row is read, by
                    // field name, everywhere below.
                    var recordValues = recordData["Table2"];
                    // The approval step and approval field tables sit directly after a run of
                    // tables sized by the section count. For example, 5 section rows give index 7,
                    // so steps are read from "Table7" and fields from "Table8".
                    int approvalTableIndex = TableStep1.Count() + 2;
                    var approvalSteps = data["Table" + approvalTableIndex];
                    var approvalFields = data["Table" + (approvalTableIndex + 1)];
                    // Requires a "Table" array with at least one row holding Approval_ID; a
                    // missing one throws here.
                    string Approval_ID = data["Table"][0]["Approval_ID"].ToString();

                    // Counts sections whose Section_Type is "otm" (any case). Each such section
                    // shifts the later tables in RecordDetails by one position.
                    int otmCount = 0;
                    var stackLayoutSection = new StackLayout();

                    // With no stored value rows nothing is built, because every field lookup below
                    // reads recordValues[0].
                    if (recordValues.Count() > 0)
                    {
                        for (int i = 0; i < TableStep1.Count(); i++)
                        {
                            // The comparison is case-insensitive because of ToLower, so "OTM" and
                            // "Otm" both count.
                            if (TableStep1[i]["Section_Type"].ToString().ToLower() == "otm")
                            {
                                otmCount++;
                            }
                        }

                        // Base positions 6 and 11 are moved by the otm count. With 2 otm sections,
                        // table7 is read from "Table8" and table11 from "Table13". Both are
                        // indexed by the step position p, so their rows must line up one-to-one
                        // with approvalSteps.
                        var table7 = recordData["Table" + (6 + otmCount)];
                        var table11 = recordData["Table" + (11 + otmCount)];
                        // Holds the current-stage card, if there is one, followed by the scroll
                        // view of all other cards. This keeps the editable step above the history.
                        var stackLayoutMain = new StackLayout();

                        // The loop index p serves three purposes: it selects the step row, the
                        // matching rows of table7 and table11, and the numeric suffix p+1 of the
                        // R_ field names.
                        for (int p = 0; p < approvalSteps.Count(); p++)
                        {
                            // Only steps of type "approval" get status and comment content. Other
                            // group types fall through to the shorter card built further down.
                            if (approvalSteps[p]["Group_Type"].ToString().ToLower() == "approval")
                            {
                                // Current_Stage is compared as text, so only the exact string "1"
                                // marks the step the user acts on. Any other value renders a
                                // read-only history card.
                                if (approvalSteps[p]["Current_Stage"].ToString().ToLower() == "1")
                                {
                                    // The approval field rows are read by position, not by name.
                                    // Row 0 and row 1 are the first two fields, row 2 defines the
                                    // status field and row 3 the comment field. At least four rows
                                    // are required or this throws.
                                    string field1DisplayName = approvalFields[0]["Display_Name"].ToString();
                                    string field1Name = approvalFields[0]["Field_Name"].ToString();
                                    string field2DisplayName = approvalFields[1]["Display_Name"].ToString();
                                    string field2Name = approvalFields[1]["Field_Name"].ToString();
                                    string statusDisplayName = approvalFields[2]["Display_Name"].ToString();
                                    string statusFieldName = approvalFields[2]["Field_Name"].ToString();
                                    // Valid_Values is a "~"-separated list. For example,
                                    // "Approved~Rejected~Pending" yields three status buttons in
                                    // that order, with indexes 0, 1 and 2.
                                    string[] statusValidValues = approvalFields[2]["Valid_Values"].ToString().Split('~');
                                    string statusFieldId = approvalFields[2]["Field_ID"].ToString();
                                    string commentDisplayName = approvalFields[3]["Display_Name"].ToString();
                                    string commentFieldName = approvalFields[3]["Field_Name"].ToString();
                                    string commentFieldId = approvalFields[3]["Field_ID"].ToString();

                                    // Every card in this method has the same shape: a two-row grid
                                    // whose first row is the header and whose second, auto-sized
                                    // row holds the details.
                                    MaterialCard materialCardHead = new MaterialCard
                                    {
                                        BackgroundColor = Color.FromHex("#fff"),
                                        Padding = new Thickness(10, 15),
                                        HasShadow = false
                                    };

                                    Xamarin.Forms.Grid gridView = new Xamarin.Forms.Grid();

                                    // The header row takes the remaining height and the content
                                    // row sizes to its children, in one full-width column.
                                    gridView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                                    gridView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                                    gridView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                                    StackLayout stackLayoutHead = new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        Padding = new Thickness(5)
                                    };

                                    StackLayout stackLayoutHeadContent = new StackLayout
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.Start,
                                        Margin = new Thickness(7)
                                    };

                                    // Heading text comes from the step's Group_Display_Name.
                                    MaterialLabel labelGroupName = new MaterialLabel
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.Center,
                                        FontSize = 18,
                                        FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                        Text = approvalSteps[p]["Group_Display_Name"].ToString()
                                    };

                                    stackLayoutHead.Children.Add(labelGroupName);

                                    // A badge with the Due_Days text is shown only when that text
                                    // contains "due" (any case). It is read from the table7 row
                                    // with the same index as this step.
                                    if (table7[p]["Due_Days"].ToString().ToLower().Contains("due"))
                                    {
                                        var dueLayout = new AbsoluteLayout();
                                        var dueFrame = new ExtendedFrame
                                        {
                                            BackgroundColor = Color.FromHex("#D8930F")
                                        };
                                        var dueLabel = new MaterialLabel
                                        {
                                            HorizontalOptions = LayoutOptions.Center,
                                            VerticalOptions = LayoutOptions.CenterAndExpand,
                                            FontSize = 12,
                                            TextColor = Material.GetResource<Color>("Material.Color.Surface"),
                                            FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                            Text = table7[p]["Due_Days"].ToString()
                                        };
                                        dueFrame.Content = dueLabel;
                                        // PositionProportional makes only x and y proportional.
                                        // (0, 1) pins the badge to the left and bottom of its
                                        // AbsoluteLayout, while 100 by 20 stays an absolute size.
                                        AbsoluteLayout.SetLayoutBounds(dueFrame, new Rectangle(0, 1, 100, 20));
                                        AbsoluteLayout.SetLayoutFlags(dueFrame, AbsoluteLayoutFlags.PositionProportional);
                                        dueLayout.Children.Add(dueFrame);
                                        stackLayoutHead.Children.Add(dueLayout);
                                    }

                                    var labelStatus = new MaterialLabel
                                    {
                                        Text = "Status",
                                        FontSize = 15,
                                        TextColor = Material.GetResource<Color>("Material.Color.PrimaryVariant"),
                                        FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                    };

                                    var stackLayoutStatusButtons = new StackLayout
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand
                                    };

                                    List<RadioItem> radioItems = new List<RadioItem>();
                                    // Each status option gets an item whose ID is its position in
                                    // Valid_Values.
                                    for (int i = 0; i < statusValidValues.Length; i++)
                                    {
                                        radioItems.Add(new RadioItem { ID = i, Name = statusValidValues[i].ToString() });
                                    }

                                    // The button group reports clicks by index, and this list maps
                                    // that index back to the option text.
                                    List<string> apprStatusList = statusValidValues.ToList();

                                    // FieldID and FieldName tie the buttons to the status field
                                    // defined by approval field row 2, so the selection can be
                                    // matched to that field.
                                    ButtonGroup buttonGroupApproval = new ButtonGroup
                                    {
                                        FieldID = statusFieldId,
                                        FieldName = statusFieldName,
                                        Rounded = false,
                                        IsNumber = false,
                                        ViewBackgroundColor = Color.Transparent,
                                        BorderColor = Color.Transparent,
                                        OutlineColor = Color.Transparent,
                                        BackgroundColor = Color.Gray,
                                        TextColor = Color.White,
                                        SelectedTextColor = Color.White,
                                        SelectedBackgroundColor = Color.FromHex("#1565C0"),
                                        SelectedBorderColor = Color.FromHex("#1565C0"),
                                        SelectedFrameBackgroundColor = commfns.GetApproverSelectedFrameBackgroundColor(),
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.Center,
                                        Padding = new Thickness(5),
                                        Items = apprStatusList
                                    };

                                    // The handler receives the clicked index and recolours the
                                    // selected button by the chosen text, ignoring case.
                                    // "approved" and "accepted" share one colour, "rejected" gets
                                    // another, and anything else returns to the same colour used
                                    // at creation. All three selected-colour properties are set
                                    // together so the fill, border and frame match.
                                    buttonGroupApproval.Clicked += (int s) =>
                                    {
                                        string selectedStatus = apprStatusList[s];
                                        if (selectedStatus.ToLower() == "approved" || selectedStatus.ToLower() == "accepted")
                                        {
                                            buttonGroupApproval.SelectedBackgroundColor = buttonGroupApproval.SelectedBorderColor = buttonGroupApproval.SelectedFrameBackgroundColor = Color.FromHex("#1ba40a");
                                            return;
                                        }
                                        if (selectedStatus.ToLower() == "rejected")
                                        {
                                            buttonGroupApproval.SelectedBackgroundColor = buttonGroupApproval.SelectedBorderColor = buttonGroupApproval.SelectedFrameBackgroundColor = Color.FromHex("#b90707");
                                            return;
                                        }
                                        buttonGroupApproval.SelectedBackgroundColor = buttonGroupApproval.SelectedBorderColor = buttonGroupApproval.SelectedFrameBackgroundColor = Color.FromHex("#1565c0");
                                    };

                                    // Preselects the stored status. Array.IndexOf needs an exact,
                                    // case-sensitive match. For example, a stored "Rejected" in
                                    // "Approved~Rejected" gives index 1, while a stored "rejected"
                                    // gives -1.
                                    int selectedIndex = Array.IndexOf(statusValidValues, recordValues[0][statusFieldName].ToString());
                                    if (selectedIndex >= 0)
                                    {
                                        buttonGroupApproval.SelectedIndex = selectedIndex;
                                        // The colour is chosen with the same text rules as the
                                        // click handler, so a status loaded from the record looks
                                        // the same as one the user just clicked.
                                        if (recordValues[0][statusFieldName].ToString() == statusValidValues[selectedIndex].ToString())
                                        {
                                            if (statusValidValues[selectedIndex].ToString().ToLower() == "approved" || statusValidValues[selectedIndex].ToString().ToLower() == "accepted")
                                            {
                                                buttonGroupApproval.SelectedBackgroundColor = buttonGroupApproval.SelectedBorderColor = buttonGroupApproval.SelectedFrameBackgroundColor = Color.FromHex("#1ba40a");
                                            }
                                            else if (statusValidValues[selectedIndex].ToString().ToLower() == "rejected")
                                            {
                                                buttonGroupApproval.SelectedBackgroundColor = buttonGroupApproval.SelectedBorderColor = buttonGroupApproval.SelectedFrameBackgroundColor = Color.FromHex("#b90707");
                                            }
                                            else
                                            {
                                                buttonGroupApproval.SelectedBackgroundColor = buttonGroupApproval.SelectedBorderColor = buttonGroupApproval.SelectedFrameBackgroundColor = Color.FromHex("#1565c0");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An empty or unrecognised stored status selects the first
                                        // option. No colour is chosen on this path.
                                        buttonGroupApproval.SelectedIndex = 0;
                                    }

                                    stackLayoutStatusButtons.Children.Add(buttonGroupApproval);
                                    // Kept in a member so the selected status can be read after
                                    // this method returns. It is copied into apprControls when the
                                    // card is finished.
                                    apprStatus = buttonGroupApproval;

                                    var stackLayoutStatus = new StackLayout();
                                    stackLayoutStatus.Children.Add(labelStatus);
                                    stackLayoutStatus.Children.Add(stackLayoutStatusButtons);

                                    var labelComment = new MaterialLabel
                                    {
                                        Text = "Comment",
                                        FontSize = 15,
                                        TextColor = Material.GetResource<Color>("Material.Color.PrimaryVariant"),
                                        FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                    };

                                    // Prefilled with the stored comment. FieldID and FieldName
                                    // link it to approval field row 3 in the same way the buttons
                                    // are linked to row 2.
                                    var editorComment = new ExtendedEditor
                                    {
                                        AutoSize = EditorAutoSizeOption.TextChanges,
                                        BorderColor = Color.Gray,
                                        PlaceholderColor = Material.GetResource<Color>("Material.Color.Secondary"),
                                        BackgroundColor = Material.GetResource<Color>("Material.Color.OnPrimary"),
                                        FieldID = commentFieldId,
                                        FieldName = commentFieldName,
                                        Text = recordValues[0][commentFieldName].ToString(),
                                        Visual = VisualMarker.Material
                                    };
                                    // Kept alongside apprStatus so the entered comment can be read
                                    // later. It is copied into apprControls below.
                                    apprCmt = editorComment;

                                    var stackLayoutComment = new StackLayout();
                                    stackLayoutComment.Children.Add(labelComment);
                                    stackLayoutComment.Children.Add(editorComment);

                                    stackLayoutHeadContent.Children.Add(stackLayoutStatus);
                                    stackLayoutHeadContent.Children.Add(stackLayoutComment);

                                    // When location tracking is on, the current-stage card also
                                    // gets a map with a waiting message. The map is filled in
                                    // asynchronously.
                                    if (LocationTracking)
                                    {
                                        var labelLocation = new MaterialLabel
                                        {
                                            Text = "Current Location",
                                            FontSize = 15,
                                            TextColor = Material.GetResource<Color>("Material.Color.PrimaryVariant"),
                                            FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                        };

                                        var lblLocationWaitingText = new MaterialLabel
                                        {
                                            Text = "Please wait... Getting your current location.",
                                            FontSize = 13,
                                            FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                        };

                                        // The fixed size request of 150 by 960 gives the map room
                                        // before any pin or region exists.
                                        var map = new Map
                                        {
                                            IsShowingUser = true,
                                            MapType = MapType.Street,
                                            VerticalOptions = LayoutOptions.FillAndExpand,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            HeightRequest = 150,
                                            WidthRequest = 960
                                        };

                                        // Queues the location work and returns at once, so the
                                        // card is built and returned before any position is known.
                                        // The label, map, LatLon and LocationDetails are all
                                        // updated later on the main thread. Any exception ends
                                        // that work silently, leaving whatever state had been
                                        // reached.
                                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                                        {
                                            try
                                            {
                                                var position = await locService.GetLocationAsync();
                                                // Without a position the waiting text is replaced by
                                                // a failure message. No pin is added and neither
                                                // LatLon nor LocationDetails is set.
                                                if (position == null)
                                                {
                                                    lblLocationWaitingText.Text = "Unable to get location details";
                                                    return;
                                                }

                                                var pos = new Position(position.Latitude, position.Longitude);
                                                string strAddress = "";
                                                // Reverse geocoding is optional. A null or empty
                                                // result leaves the address as an empty string, and
                                                // the pin and LocationDetails then carry no address.
                                                var addresses = await locService.GetAddressesForPositionAsync(position);
                                                if (addresses != null)
                                                {
                                                    Plugin.Geolocator.Abstractions.Address address = null;
                                                    if (addresses.Count > 0)
                                                    {
                                                        address = addresses.FirstOrDefault();
                                                    }
                                                    // The first address is joined with ", " as feature
                                                    // name, sub-locality, locality, country code and
                                                    // postal code. Missing parts leave empty slots
                                                    // between the commas.
                                                    strAddress = address != null ? address.FeatureName + ", " + address.SubLocality + ", " + address.Locality + ", " + address.CountryCode + ", " + address.PostalCode : "";
                                                }

                                                // The pin shows the user's own position, labelled
                                                // with Username.
                                                var pin = new Pin
                                                {
                                                    Position = pos,
                                                    Label = Username,
                                                    Address = strAddress,
                                                    Type = PinType.Place
                                                };
                                                map.Pins.Add(pin);
                                                // The view is centred on the user with a 5-mile
                                                // radius. The waiting text is hidden only after this
                                                // succeeds.
                                                map.MoveToRegion(MapSpan.FromCenterAndRadius(pos, Distance.FromMiles(5)));
                                                lblLocationWaitingText.IsVisible = false;

                                                // The coordinates are saved as "lat,lon" text using
                                                // the invariant number format. For example,
                                                // this could be "12.5,77.25" in any culture.
                                                LatLon = position.Latitude.ToString(CultureInfo.InvariantCulture) + "," + position.Longitude.ToString(CultureInfo.InvariantCulture);
                                                // Stored together with LatLon so both describe the
                                                // same fix. It is empty when no address was found.
                                                LocationDetails = strAddress;

                                                object addressControl = new object();
                                                // If the form has a "welbevik_addressforpin" control,
                                                // its text is geocoded and a second pin is added.
                                                // The map stays centred on the user's position, not
                                                // on the address.
                                                addressControl = cflowfns.FindElementByField("welbevik_addressforpin", AllSectionControls);
                                                // If the form has no such control, only the user's
                                                // pin is shown.
                                                if (addressControl != null)
                                                {
                                                    // The control is identified by its runtime type
                                                    // name, compared in lower case. Editors and pickers
                                                    // are read directly; any other type is cast to
                                                    // ExtendedMaterialTextField, and a type that is none
                                                    // of these throws into the catch below.
                                                    string controlType = addressControl.GetType().Name.ToString();
                                                    string strValue = "";
                                                    switch (controlType.ToLower())
                                                    {
                                                        case "extendededitor":
                                                            strValue = ((ExtendedEditor)addressControl).Text;
                                                            break;
                                                        case "extendedpicker":
                                                            var picker = (ExtendedPicker)addressControl;
                                                            strValue = picker.Items[picker.SelectedIndex];
                                                            break;
                                                        default:
                                                            var textField = (ExtendedMaterialTextField)addressControl;
                                                            strValue = textField.Text;
                                                            break;
                                                    }

                                                    // Only the first geocoding result is used. A null or
                                                    // empty result adds no second pin.
                                                    var positions = await locService.GetPositionsForAddressAsync(strValue);
                                                    if (positions != null)
                                                    {
                                                        var positionList = positions.ToList();
                                                        if (positionList.Count > 0)
                                                        {
                                                            var addressPosition = positionList[0];
                                                            var addressPos = new Position(addressPosition.Latitude, addressPosition.Longitude);
                                                            var addressPin = new Pin
                                                            {
                                                                Position = addressPos,
                                                                Label = "Location",
                                                                Address = strValue,
                                                                Type = PinType.SavedPin
                                                            };
                                                            map.Pins.Add(addressPin);
                                                            map.MoveToRegion(MapSpan.FromCenterAndRadius(pos, Distance.FromMiles(5)));
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        });

                                        // The location block is appended after the status and
                                        // comment blocks, so it appears last in the card.
                                        var stackLayoutLocation = new StackLayout();
                                        stackLayoutLocation.Children.Add(labelLocation);
                                        stackLayoutLocation.Children.Add(lblLocationWaitingText);
                                        stackLayoutLocation.Children.Add(map);

                                        stackLayoutHeadContent.Children.Add(stackLayoutLocation);
                                    }

                                    // The header goes to row 0 and the details to row 1 of the
                                    // card's grid.
                                    gridView.Children.Add(stackLayoutHead, 0, 0);
                                    gridView.Children.Add(stackLayoutHeadContent, 0, 1);

                                    materialCardHead.Content = gridView;
                                    // The current-stage card goes straight into stackLayoutMain,
                                    // before the scroll view is added after the loop, so it always
                                    // sits above the history cards.
                                    stackLayoutMain.Children.Add(materialCardHead);

                                    // Exposes the two editors to the rest of the view model. If no
                                    // step has Current_Stage "1", these assignments never run in
                                    // this call.
                                    apprControls.ApprovalStatus = apprStatus;
                                    apprControls.ApprovalComment = apprCmt;
                                }
                                else
                                {
                                    // Stored values for past steps are looked up by name with a
                                    // one-based suffix. For example, p = 0 reads "R_Status1",
                                    // "R_Approved By1", "R_Approved Date1" and "R_Comments1", so
                                    // these columns must exist in the first value row.
                                    string approvedByField = "R_Approved By" + (p + 1).ToString();
                                    string approvedDateField = "R_Approved Date" + (p + 1).ToString();
                                    string statusField = "R_Status" + (p + 1).ToString();
                                    string commentsField = "R_Comments" + (p + 1).ToString();

                                    MaterialCard materialCardHead = new MaterialCard
                                    {
                                        BackgroundColor = Color.FromHex("#fff"),
                                        Padding = new Thickness(10, 15),
                                        HasShadow = false
                                    };

                                    Xamarin.Forms.Grid gridView = new Xamarin.Forms.Grid();

                                    gridView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                                    gridView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                                    gridView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                                    StackLayout stackLayoutHead = new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        Padding = new Thickness(5)
                                    };

                                    StackLayout stackLayoutHeadContent = new StackLayout
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.Start,
                                        Margin = new Thickness(10)
                                    };

                                    MaterialLabel labelLVformName = new MaterialLabel
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.Center,
                                        FontSize = 18,
                                        TextColor = Material.GetResource<Color>("Material.Color.PrimaryVariant"),
                                        FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                        Text = approvalSteps[p]["Group_Display_Name"].ToString()
                                    };

                                    // An empty badge placed at the right end of the header. Its
                                    // text is never set in this method.
                                    MaterialLabel labelStageBadge = new MaterialLabel
                                    {
                                        HorizontalOptions = LayoutOptions.End,
                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                        HorizontalTextAlignment = TextAlignment.End,
                                        BackgroundColor = Material.GetResource<Color>("Material.Color.Secondary"),
                                        Text = ""
                                    };

                                    stackLayoutHead.Children.Add(labelLVformName);
                                    stackLayoutHead.Children.Add(labelStageBadge);

                                    var internalLeftLayout = new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal
                                    };

                                    var internalRightLayout = new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal
                                    };

                                    // With no table7 rows the card shows only its heading. When
                                    // rows exist, table7[p] and table11[p] must exist for this
                                    // step or the code throws.
                                    if (table7.Count() > 0)
                                    {
                                        // Starts green with the stored status text. The Due_Days
                                        // branches below may recolour it or replace its text.
                                        var lblStatus = new ExtendedMaterialLabel
                                        {
                                            FieldName = statusField,
                                            FontSize = 15,
                                            Text = recordValues[0][statusField].ToString(),
                                            TextColor = Color.Green
                                        };

                                        var lblApprovedBy = new MaterialLabel
                                        {
                                            FontSize = 14,
                                            Text = "By " + recordValues[0][approvedByField].ToString(),
                                            TextColor = Color.Default,
                                            FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                        };

                                        // Timestamp icon shown beside the approval date in the
                                        // right-hand row.
                                        var imgTimer = new Image { Source = "aprovetimestamp.png", WidthRequest = 15 };

                                        var lblTotalTime = new MaterialLabel
                                        {
                                            FontSize = 14,
                                            Text = recordValues[0][approvedDateField].ToString(),
                                            FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                        };

                                        // Location and Address come from the table11 row with this
                                        // step's index. A non-empty location makes the map button
                                        // appear.
                                        string approvedLocation = table11[p]["Location"].ToString();
                                        string approvedAddress = table11[p]["Address"].ToString();

                                        // Hidden by default, so steps without a recorded location
                                        // show no map button.
                                        ImageButton btnShowMap = new ImageButton { Source = "ic_map.png", HeightRequest = 25, WidthRequest = 25, IsVisible = false, Margin = new Thickness(5, 0) };

                                        if (approvedLocation.Length > 0)
                                        {
                                            // The button's StyleClass list carries the location,
                                            // address and approver name. The handler reads them
                                            // back from the sender, so each button opens its own
                                            // step's data.
                                            List<string> btnLocSource = new List<string> { approvedLocation, approvedAddress, recordValues[0][approvedByField].ToString() };
                                            btnShowMap.StyleClass = btnLocSource;
                                            btnShowMap.IsVisible = true;
                                            btnShowMap.Clicked += (s, e) =>
                                            {
                                                try
                                                {
                                                    // The list is copied from the clicked button and
                                                    // handed to a modal MapView. The push is not
                                                    // awaited, and any exception is dropped.
                                                    List<string> locationSource = ((ImageButton)s).StyleClass.ToList();
                                                    _navigationService.PushModalAsync(new MapView(locationSource), true);
                                                }
                                                catch (Exception ex)
                                                {
                                                }
                                            };
                                            // Inside this branch the location is non-empty, so
                                            // this keeps the button visible.
                                            btnShowMap.IsVisible = !String.IsNullOrEmpty(approvedLocation);
                                        }

                                        // Due_Days decides how the step is drawn. The checks run
                                        // in order, so text containing "reject" wins over "reset",
                                        // and both win over "due". For example, "Rejected" gives a
                                        // red status with comments, "Reset" replaces the status
                                        // text with "Reset ", "2 days due" or "" shows only
                                        // "Waiting for approval ", and anything else keeps the
                                        // green approved layout.
                                        string dueDays = table7[p]["Due_Days"].ToString().ToLower();

                                        if (dueDays.Contains("reject"))
                                        {
                                            lblStatus.TextColor = Color.Red;

                                            internalLeftLayout.Children.Add(lblStatus);
                                            internalLeftLayout.Children.Add(lblApprovedBy);

                                            internalRightLayout.Children.Add(btnShowMap);
                                            internalRightLayout.Children.Add(imgTimer);
                                            internalRightLayout.Children.Add(lblTotalTime);

                                            var commentLayout = new StackLayout
                                            {
                                                Orientation = StackOrientation.Horizontal
                                            };

                                            // The comment strip is laid out but hidden when the
                                            // stored comment is empty.
                                            commentLayout.IsVisible = recordValues[0][commentsField].ToString().Length > 0;

                                            // A 2-unit-wide BoxView draws a coloured bar to the
                                            // left of the comment. Red marks a rejection here.
                                            commentLayout.Children.Add(new BoxView()
                                            {
                                                WidthRequest = 2,
                                                BackgroundColor = Color.Red
                                            });
                                            commentLayout.Children.Add(new MaterialLabel() { Text = recordValues[0][commentsField].ToString() });

                                            stackLayoutHeadContent.Children.Add(internalLeftLayout);
                                            stackLayoutHeadContent.Children.Add(internalRightLayout);
                                            stackLayoutHeadContent.Children.Add(commentLayout);
                                        }
                                        else if (dueDays.Contains("reset"))
                                        {
                                            lblStatus.TextColor = Color.Red;
                                            // The stored status text is replaced, so a reset step
                                            // always reads "Reset " whatever value is stored.
                                            lblStatus.Text = "Reset ";

                                            internalLeftLayout.Children.Add(lblStatus);
                                            internalLeftLayout.Children.Add(lblApprovedBy);

                                            internalRightLayout.Children.Add(btnShowMap);
                                            internalRightLayout.Children.Add(imgTimer);
                                            internalRightLayout.Children.Add(lblTotalTime);

                                            var commentLayout = new StackLayout
                                            {
                                                Orientation = StackOrientation.Horizontal
                                            };

                                            commentLayout.IsVisible = recordValues[0][commentsField].ToString().Length > 0;

                                            commentLayout.Children.Add(new BoxView()
                                            {
                                                WidthRequest = 2,
                                                BackgroundColor = Color.Red
                                            });
                                            commentLayout.Children.Add(new MaterialLabel() { Text = recordValues[0][commentsField].ToString() });

                                            stackLayoutHeadContent.Children.Add(internalLeftLayout);
                                            stackLayoutHeadContent.Children.Add(internalRightLayout);
                                            stackLayoutHeadContent.Children.Add(commentLayout);
                                        }
                                        else if (dueDays.Contains("due") || dueDays == "")
                                        {
                                            // A pending step shows only this centred grey text.
                                            // The approver, date, map button and comment are not
                                            // added.
                                            lblStatus.Text = "Waiting for approval ";
                                            lblStatus.TextColor = Color.Gray;
                                            lblStatus.FontSize = 15;
                                            lblStatus.HorizontalTextAlignment = TextAlignment.Center;

                                            internalLeftLayout.Children.Add(lblStatus);
                                            stackLayoutHeadContent.Children.Add(internalLeftLayout);
                                        }
                                        else
                                        {
                                            internalLeftLayout.Children.Add(lblStatus);
                                            internalLeftLayout.Children.Add(lblApprovedBy);

                                            internalRightLayout.Children.Add(btnShowMap);
                                            internalRightLayout.Children.Add(imgTimer);
                                            internalRightLayout.Children.Add(lblTotalTime);

                                            var commentLayout = new StackLayout
                                            {
                                                Orientation = StackOrientation.Horizontal
                                            };

                                            commentLayout.IsVisible = recordValues[0][commentsField].ToString().Length > 0;

                                            // The bar beside the comment is green on this path,
                                            // matching the green status label.
                                            commentLayout.Children.Add(new BoxView()
                                            {
                                                WidthRequest = 2,
                                                BackgroundColor = Color.Green
                                            });
                                            commentLayout.Children.Add(new MaterialLabel() { Text = recordValues[0][commentsField].ToString() });

                                            stackLayoutHeadContent.Children.Add(internalLeftLayout);
                                            stackLayoutHeadContent.Children.Add(internalRightLayout);
                                            stackLayoutHeadContent.Children.Add(commentLayout);
                                        }
                                    }

                                    gridView.Children.Add(stackLayoutHead, 0, 0);
                                    gridView.Children.Add(stackLayoutHeadContent, 0, 1);

                                    materialCardHead.Content = gridView;
                                    // Read-only approval cards go into the scrolled section, in
                                    // step order, below the current-stage card.
                                    stackLayoutSection.Children.Add(materialCardHead);
                                }
                            }
                            else if (approvalSteps.Count() != p + 1)
                            {
                                // Uses the same one-based suffix as approval steps, so p = 2 reads
                                // "R_Approved By3" and "R_Approved Date3".
                                string approvedByField = "R_Approved By" + (p + 1).ToString();
                                string approvedDateField = "R_Approved Date" + (p + 1).ToString();

                                MaterialCard materialCardHead = new MaterialCard
                                {
                                    BackgroundColor = Color.FromHex("#fff"),
                                    Padding = new Thickness(10, 15),
                                    HasShadow = false
                                };

                                Xamarin.Forms.Grid gridView = new Xamarin.Forms.Grid();

                                gridView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                                gridView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                                gridView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                                StackLayout stackLayoutHead = new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Padding = new Thickness(5)
                                };

                                StackLayout stackLayoutHeadContent = new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Start,
                                    Margin = new Thickness(10)
                                };

                                MaterialLabel labelLVformName = new MaterialLabel
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Center,
                                    FontSize = 18,
                                    TextColor = Material.GetResource<Color>("Material.Color.PrimaryVariant"),
                                    FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular"),
                                    Text = approvalSteps[p]["Group_Display_Name"].ToString()
                                };

                                stackLayoutHead.Children.Add(labelLVformName);

                                // Approver and date are shown only when both stored values are
                                // non-empty. Otherwise the card keeps just its heading.
                                if (recordValues[0][approvedByField].ToString().Length > 0 && recordValues[0][approvedDateField].ToString().Length > 0)
                                {
                                    var internalLeftLayout = new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal
                                    };

                                    var internalRightLayout = new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal
                                    };

                                    var lblApprovedBy = new MaterialLabel
                                    {
                                        FontSize = 14,
                                        TextColor = Color.Default
                                    };

                                    var imgTimer = new Image { Source = "aprovetimestamp.png", WidthRequest = 15 };

                                    var lblTotalTime = new MaterialLabel
                                    {
                                        FontSize = 14
                                    };

                                    // The values are shown as stored, with no "By " prefix. This
                                    // differs from the approval history cards.
                                    lblApprovedBy.Text = recordValues[0][approvedByField].ToString();
                                    lblTotalTime.Text = recordValues[0][approvedDateField].ToString();

                                    internalLeftLayout.Children.Add(lblApprovedBy);

                                    internalRightLayout.Children.Add(imgTimer);
                                    internalRightLayout.Children.Add(lblTotalTime);

                                    stackLayoutHeadContent.Children.Add(internalLeftLayout);
                                    stackLayoutHeadContent.Children.Add(internalRightLayout);
                                }

                                gridView.Children.Add(stackLayoutHead, 0, 0);
                                gridView.Children.Add(stackLayoutHeadContent, 0, 1);

                                materialCardHead.Content = gridView;
                                // Added to the same scrolled section as approval history cards, so
                                // the two kinds interleave in step order.
                                stackLayoutSection.Children.Add(materialCardHead);
                            }
                        }

                        // The scroll view wraps all non-current cards. It is added after the loop,
                        // so it always follows the current-stage card in stackLayoutMain.
                        var scrollView = new ScrollView()
                        {
                            Content = stackLayoutSection
                        };

                        stackLayoutMain.Children.Add(scrollView);
                        // This is the only point where content enters the returned container.
                        // Everything built above is discarded if an exception occurred earlier.
                        stackLayoutApprovalDetails.Children.Add(stackLayoutMain);
                    }
                }
            }
            catch (Exception ex)
            {
                // Clears the busy flag so the page is not left showing a busy state after a
                // failure. The container returned below is then empty.
                IsBusy = false;
            }

            // Returns the filled panel on success. It is empty when the JSON is invalid, there are
            // no value rows, or building failed.
            return stackLayoutApprovalDetails;
        }

        #endregion Control Generate Methods
    }
}
