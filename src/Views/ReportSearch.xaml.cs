/*
 * Builds a popup search form from a JSON list of report filter definitions. When the user taps
 * Search, it packs the entries into delimited strings on the report view model and then runs the
 * view model's report command. The constructor calls GetSearchList, which parses the definitions
 * and creates one labelled input per row, or two date pickers for a date row. It records every
 * input in SearchControls in creation order. BtnDone_Clicked walks that list in the same order and
 * appends a field name, display name, operator and value to four parallel "|!"-separated lists, so
 * position n in each list describes the same control.
 */
using ZalriTix.CustomControls;
using ZalriTix.Models;
using ZalriTix.ViewModels;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Linq;
using ZalriTix.Behaviors;
using XF.Material.Forms;
using System.Text;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using XF.Material.Forms.UI;
using ZalriTix.Helpers;

namespace ZalriTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportSearch : PopupPage
    {
        /// <summary>
        /// Supplies FnTrimParameter, which is applied to each packed list before it is stored on
        /// the view model.
        /// </summary>
        private readonly CommonFunctions commFunction;
        /// <summary>
        /// Replaced by the rows deserialized in GetSearchList; the empty list from the constructor
        /// remains only if that step throws first.
        /// </summary>
        List<RptSearchFields> SearchField;
        /// <summary>
        /// Holds every input control GetSearchList creates, in creation order. Only
        /// ExtendedDatePicker, ExtendedPicker and ExtendedMaterialTextField instances are ever
        /// added, and BtnDone_Clicked relies on that when it casts.
        /// </summary>
        readonly List<object> SearchControls;
        /// <summary>
        /// Receives the four packed search lists; its CmdGetreport command runs the report.
        /// </summary>
        readonly ViewTblReportViewModel vm;
        readonly ActivityIndicator activityLoader;
        /// <summary>
        /// JSON text with the search definitions under a "Table" key; being readonly, it can only
        /// be set in the constructor.
        /// </summary>
        readonly string strSearch = "";
        /// <summary>
        /// Hosts the generated form; GetSearchList sets its Content once all rows are built.
        /// </summary>
        public ScrollView stContainer;
        /// <summary>
        /// Shared style for every text field GetSearchList creates, so it must be built before that
        /// call. The placeholder text is set but coloured transparent and never floats, so an empty
        /// field shows only its underline.
        /// </summary>
        readonly Style TxtStyle;
        public ReportSearch(ViewTblReportViewModel tblViewModel, string strSearchDetails)
        {
            stContainer = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Padding = new Thickness(10)
            };
            TxtStyle = new Style(typeof(MaterialTextField))
            {
                Setters = {
                      new Setter {
                          Property = MaterialTextField.HorizontalOptionsProperty,
                          Value = LayoutOptions.FillAndExpand
                      },
                      new Setter {
                          Property = MaterialTextField.PlaceholderProperty,
                          Value = "Enter Value"
                      },
                      new Setter {
                          Property = MaterialTextField.PlaceholderColorProperty,
                          Value = Color.Transparent,
                      },
                      new Setter {
                          Property = MaterialTextField.UnderlineColorProperty,
                          Value = Color.Gray,
                      },
                      new Setter {
                          Property = MaterialTextField.BackgroundColorProperty,
                          Value = Color.Transparent,
                      },
                     new Setter {
                          Property = MaterialTextField.FloatingPlaceholderEnabledProperty,
                          Value = false,
                      },
                     new Setter {
                          Property = MaterialTextField.AlwaysShowUnderlineProperty,
                          Value = true,
                      },
                        new Setter {
                          Property = MaterialTextField.HorizontalPaddingProperty,
                          Value = 5,
                      },
                  new Setter {
                          Property = MaterialTextField.FloatingPlaceholderEnabledProperty,
                          Value = false,
                      }
                }
            };
            // Content is reassigned at the end of the constructor, so the code-built layout
            // replaces whatever InitializeComponent set as content.
            InitializeComponent();
            commFunction = new CommonFunctions();

            // SearchControls must exist before GetSearchList runs, because that method adds to it.
            SearchField = new List<RptSearchFields>();
            SearchControls = new List<object>();
            vm = tblViewModel;
            // GetSearchList parses this value, so it has to be assigned before the call below.
            strSearch = strSearchDetails;
            AbsoluteLayout layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20, 20, 20, 50)
            };

            activityLoader = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            StackLayout btnlayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15),
                Orientation = StackOrientation.Horizontal
            };
            // GetSearchList reads strSearch, TxtStyle, activityLoader, stContainer and
            // SearchControls. It must stay after all of them are assigned, because moving it above
            // the ActivityIndicator creation would leave activityLoader null when it is used.
            GetSearchList();
            // A text-style button on the left that dismisses the popup without searching.
            MaterialButton btnClosed = new MaterialButton
            {
                Text = "Close",
                ButtonType = MaterialButtonType.Text,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 70,
            };
            btnClosed.Clicked += BtnClose_Clicked;
            // The flat Search button on the right, which applies the filters and runs the report.
            MaterialButton btnDone = new MaterialButton
            {
                Text = "Search",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 70,
                ButtonType = MaterialButtonType.Flat,
            };
            btnDone.Clicked += BtnDone_Clicked;
            btnlayout.Children.Add(btnClosed);
            btnlayout.Children.Add(btnDone);
            // The scroll view fills the whole padded layout, because every bound is proportional.
            AbsoluteLayout.SetLayoutBounds(stContainer, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(stContainer, AbsoluteLayoutFlags.All);
            // X, Y and width are proportional while the height is an absolute 80. A Y of 1 pins
            // the button row to the bottom edge, and a width of 1 spans the full layout.
            AbsoluteLayout.SetLayoutBounds(btnlayout, new Rectangle(0, 1, 1, 80));
            AbsoluteLayout.SetLayoutFlags(btnlayout, AbsoluteLayoutFlags.XProportional
                   | AbsoluteLayoutFlags.YProportional
                   | AbsoluteLayoutFlags.WidthProportional);
            // Centred at half of each axis and sized to its own content.
            AbsoluteLayout.SetLayoutBounds(activityLoader, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(activityLoader, AbsoluteLayoutFlags.PositionProportional);

            // Children added later draw on top, so the button row overlays the bottom of the
            // scroll view and the loader sits above both.
            layout.Children.Add(stContainer);
            layout.Children.Add(btnlayout);
            layout.Children.Add(activityLoader);
            Content = layout;
        }
        void BtnClose_Clicked(object sender, EventArgs e)
        {
            // Leaves the view model untouched, so any filters from an earlier search stay in
            // place.
            Navigation.PopPopupAsync();
        }
        private void BtnDone_Clicked(object sender, EventArgs e)
        {
            try
            {
                StringBuilder strfieldName = new StringBuilder();
                StringBuilder strDispName = new StringBuilder();
                StringBuilder strOperator = new StringBuilder();
                StringBuilder strfieldValue = new StringBuilder();
                // With no controls, the view model keeps its previous lists, yet the report
                // command below still runs.
                if (SearchControls.Count > 0)
                {
                    foreach (var item in SearchControls)
                    {
                        // Chooses how to read each control from its runtime type name in
                        // lowercase. The final else covers ExtendedMaterialTextField, the only
                        // other type GetSearchList adds.
                        string Cname = item.GetType().Name.ToString();
                        if (Cname.ToLower() == "extendeddatepicker")
                        {
                            var extdatepicker = (ExtendedDatePicker)item;
                            strfieldName.Append(extdatepicker.FieldName + "|!");
                            strDispName.Append(extdatepicker.FieldDispName + "|!");
                            // GetSearchList gives the start picker the suffix "_Start" and the end
                            // picker "_End". The start picker becomes a ">=" bound, and any other
                            // date picker becomes "<=".
                            if (extdatepicker.StyleId == extdatepicker.FieldName + "_Start")
                            {
                                strOperator.Append(">=|!");
                            }
                            else
                            {
                                strOperator.Append("<=|!");
                            }
                            // Date values are always sent as MM/dd/yyyy, whatever display format
                            // the picker uses. The date is formatted with the invariant culture,
                            // so slashes are used whatever the device locale. An empty date still
                            // appends a bare "|!" so every list keeps one slot per control.
                            strfieldValue.Append(extdatepicker.NullableDate.HasValue ? extdatepicker.NullableDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "|!" : "|!");
                        }
                        else if (Cname.ToLower() == "extendedpicker")
                        {
                            var extpicker = (ExtendedPicker)item;
                            // SelectedIndex is -1 when nothing is chosen; that case appends an
                            // empty value, so the slot still lines up with the other lists.
                            var SelectedItem = extpicker.SelectedIndex >= 0 ? extpicker.Items[extpicker.SelectedIndex] : "";
                            strfieldName.Append(extpicker.FieldName + "|!");
                            strDispName.Append(extpicker.FieldDispName + "|!");
                            // Dropdown and text entries are always matched with "=".
                            strOperator.Append("=|!");
                            strfieldValue.Append(SelectedItem + "|!");
                        }
                        else
                        {
                            var exttextfield = (ExtendedMaterialTextField)item;
                            strfieldName.Append(exttextfield.FieldName + "|!");
                            strDispName.Append(exttextfield.FieldDispName + "|!");
                            strOperator.Append("=|!");
                            // A null Text concatenates to just "|!", so an untouched field still
                            // takes one slot.
                            strfieldValue.Append(exttextfield.Text + "|!");
                        }
                    }
                    // Example: a date row "Created" with only its start set, then a dropdown
                    // "Status" set to "Open". This builds FieldName "Created|!Created|!Status|!",
                    // Operator ">=|!<=|!=|!" and FieldValue "<start>|!|!Open|!" before trimming.
                    vm.FieldName = commFunction.FnTrimParameter(strfieldName.ToString());
                    vm.Operator = commFunction.FnTrimParameter(strOperator.ToString());
                    vm.FieldValue = commFunction.FnTrimParameter(strfieldValue.ToString());
                    vm.FieldDispName = commFunction.FnTrimParameter(strDispName.ToString());
                }

                // The report runs whether or not any control holds a value, and only if the
                // command allows it.
                if (vm.CmdGetreport.CanExecute(null))
                {
                    vm.CmdGetreport.Execute(null);
                }
                // The popup closes after the command has been started, even when the command could
                // not execute.
                Navigation.PopPopupAsync();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Parses strSearch into RptSearchFields rows and builds a labelled input per row inside
        /// one vertical stack. It then places that stack in stContainer and fills SearchControls
        /// for BtnDone_Clicked.
        /// </summary>
        public void GetSearchList()
        {
            StackLayout stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            try
            {
                activityLoader.IsVisible = activityLoader.IsRunning = true;
                // If the "Table" key is missing, the indexer yields null and the ToString call
                // below throws, which ends in the catch block.
                JToken Searchdetails = JObject.Parse(strSearch)["Table"];
                // With NullValueHandling.Ignore, JSON nulls are skipped, so the matching
                // properties keep their default values.
                SearchField = JsonConvert.DeserializeObject<List<RptSearchFields>>(Searchdetails.ToString(), new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                // Only "dd/mm/yyyy" in any letter case selects day-first display; every other
                // stored value, and the absent default, falls back to month-first.
                var Format = Preferences.Get("Format", "MM/dd/yyyy");
                if (Format.ToLower() == "dd/mm/yyyy")
                {
                    // Rewritten with capital MM, because in .NET format strings "mm" means minutes
                    // and "MM" means month.
                    Format = "dd/MM/yyyy";
                }
                else
                {
                    Format = "MM/dd/yyyy";
                }
                // With zero rows, an empty stack is still placed in the container below.
                if (SearchField.Count > 0)
                {
                    foreach (var row in SearchField)
                    {
                        // Wraps one row; it is added to the stack even when the switch below adds
                        // no control to it.
                        StackLayout layout = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Padding = new Thickness(7)
                        };
                        // Matching is case-insensitive. Any unknown Field_Type leaves an empty
                        // padded wrapper and adds no entry to SearchControls.
                        switch (row.Field_Type.ToLower())
                        {
                            case "textbox":
                                // Email rows get the email keyboard input type and a validator
                                // behaviour, and are otherwise identical to plain text rows.
                                if (row.Data_Type.ToLower() == "email")
                                {
                                    MaterialLabel lblTitle = new MaterialLabel
                                    {
                                        Text = row.Display_Name,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        TextColor = Material.GetResource<Color>("Material.Color.PrimaryVariant"),
                                        FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                    };
                                    layout.Children.Add(lblTitle);

                                    ExtendedMaterialTextField txttitle = new ExtendedMaterialTextField
                                    {
                                        Style = TxtStyle,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        InputType = MaterialTextFieldInputType.Email,
                                        FieldName = row.Filter_Field,
                                        FieldDispName = row.Display_Name,
                                        StyleId = row.Filter_Field,
                                    };
                                    txttitle.Behaviors.Add(new MaterialEmailValidatorBehavior());
                                    layout.Children.Add(txttitle);
                                    SearchControls.Add(txttitle);
                                }
                                else if (row.Data_Type.ToLower() == "date")
                                {
                                    // Both pickers share FieldName and FieldDispName. The StyleId
                                    // suffix is the only thing that tells start from end in
                                    // BtnDone_Clicked.
                                    var sDate = new ExtendedDatePicker
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        FieldName = row.Filter_Field,
                                        FieldDispName = row.Display_Name,
                                        Format = Format,
                                        StyleId = row.Filter_Field + "_Start"
                                    };
                                    var eDate = new ExtendedDatePicker
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        FieldName = row.Filter_Field,
                                        FieldDispName = row.Display_Name,
                                        Format = Format,
                                        StyleId = row.Filter_Field + "_End"
                                    };

                                    // Separate labels are added for the start and end pickers,
                                    // formed by appending " Start" and " End" to the display name.
                                    MaterialLabel lblDStart = new MaterialLabel
                                    {
                                        Text = row.Display_Name + " Start",
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        TextColor = Material.GetResource<Color>("Material.Color.PrimaryVariant"),
                                        FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                    };
                                    MaterialLabel lblDEnd = new MaterialLabel
                                    {
                                        Text = row.Display_Name + " End",
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        TextColor = Material.GetResource<Color>("Material.Color.PrimaryVariant"),
                                        FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                    };
                                    layout.Children.Add(lblDStart);
                                    layout.Children.Add(sDate);
                                    layout.Children.Add(lblDEnd);
                                    layout.Children.Add(eDate);
                                    // The start picker is added before the end picker, so its
                                    // bound always comes first in the packed lists.
                                    SearchControls.Add(sDate);
                                    SearchControls.Add(eDate);
                                }
                                else
                                {
                                    MaterialLabel lblTitle = new MaterialLabel
                                    {
                                        Text = row.Display_Name,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        TextColor = Material.GetResource<Color>("Material.Color.PrimaryVariant"),
                                        FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                    };
                                    layout.Children.Add(lblTitle);
                                    ExtendedMaterialTextField txttitle = new ExtendedMaterialTextField
                                    {
                                        Style = TxtStyle,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        FieldName = row.Filter_Field,
                                        FieldDispName = row.Display_Name,
                                        StyleId = row.Filter_Field,
                                    };
                                    layout.Children.Add(txttitle);
                                    SearchControls.Add(txttitle);
                                }
                                break;
                            case "dropdownlist":
                                MaterialLabel Typelbl = new MaterialLabel
                                {
                                    Text = row.Display_Name,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    TextColor = Material.GetResource<Color>("Material.Color.PrimaryVariant"),
                                    FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")
                                };
                                layout.Children.Add(Typelbl);
                                // The picker's text colour is set to black here; no TxtStyle is
                                // applied to it.
                                var picker = new ExtendedPicker
                                {
                                    FieldName = row.Filter_Field,
                                    FieldDispName = row.Display_Name,
                                    TextColor = Color.Black,
                                    HorizontalOptions = LayoutOptions.FillAndExpand
                                };
                                // Options are '~'-separated. An empty Valid_Values string gives a
                                // single empty option.
                                var items = row.Valid_Values.Split('~');
                                picker.ItemsSource = items;
                                layout.Children.Add(picker);
                                SearchControls.Add(picker);
                                break;
                            default:
                                break;
                        }
                        stackLayout.Children.Add(layout);
                    }
                }
                // Reached only when every row has been built; an exception skips this line and
                // leaves the container without a form.
                stContainer.Content = stackLayout;

                activityLoader.IsVisible = activityLoader.IsRunning = false;
            }
            catch (Exception)
            {
                // Hides the loader on failure too, so it is not left visible over an empty form.
                activityLoader.IsVisible = activityLoader.IsRunning = false;
            }
        }
    }
}
