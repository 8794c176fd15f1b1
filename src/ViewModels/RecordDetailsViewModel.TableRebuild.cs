/*
 * Rebuilds one of eight one-to-many tables on the record details screen from a JSON list of field
 * definitions and a JSON array of records, and returns a layout holding the new table. The row
 * list for the chosen table number is emptied and refilled with one row model per record, or with
 * one blank row when there are no records. A new RepeaterView is bound to that list, with a
 * template that draws a header (delete icon and title) and then the row's fields through
 * BindTableContent. The new repeater and the control lists that BindTableContent fills replace the
 * table's earlier entries in tblControls, AllOTMTables and AllTblControls. An optional Add New
 * button, the delete icon visibility and a footer from CreateFooterContent finish the layout, and
 * IsBusy stays raised while this runs.
 */
using ZalriTix.Helpers;
using ZalriTix.Models;
using ZalriTix.CustomControls;
using ZalriTix.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using xamForms = Xamarin.Forms;
using MaterialTextField = XF.Material.Forms.UI.MaterialTextField;
using MaterialLabel = XF.Material.Forms.UI.MaterialLabel;
using MaterialCheckBox = XF.Material.Forms.UI.MaterialCheckBox;
using XF.Material.Forms.UI;
using Plugin.FirebasePushNotification;
using SignaturePad.Forms;
using Plugin.Geolocator;
using ZXing.Net.Mobile.Forms;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// rptTabl is read only for its StyleId and Index, SecData must deserialize to a list of
        /// FieldDetails, recData is treated as the row collection, and otmID picks which of the
        /// tables 1 to 8 is rebuilt. A value outside that range matches no case in the switches
        /// below, so no row list is reset or bound to the repeater.
        /// </summary>
        public xamForms.StackLayout DynamicallyAddRowToTable(RepeaterView rptTabl, JToken recData, JToken SecData, int otmID)
        {
            // The outer layout is created before the try so that it can still be returned when an
            // exception stops the build partway. Callers then get whatever children had been added
            // by that point, possibly none.
            var tblStkLayout = new xamForms.StackLayout { HorizontalOptions = xamForms.LayoutOptions.FillAndExpand };
            try
            {
                // IsBusy is set back to false both at the normal end and in the catch, so the busy
                // state is cleared on either path.
                IsBusy = true;

                // otmCntlList and tblRows start empty and are filled here only through the
                // BindTableContent calls. These same list instances later become this table's
                // entries in tblControls and AllTblControls.
                List<OTMControls> otmCntlList = new List<OTMControls>();
                List<List<object>> tblRows = new List<List<object>>();
                // Collects every delete label the item template creates, so their visibility can
                // be switched together once the Add New decision below is made.
                List<xamForms.Label> delCntl = new List<xamForms.Label>();
                anyTableFieldEditable = false;
                List<FieldDetails> fDetails;
                // NullValueHandling.Ignore skips JSON nulls, so those FieldDetails properties keep
                // their default values instead of being assigned null.
                fDetails = JsonConvert.DeserializeObject<List<FieldDetails>>(SecData.ToString(), new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                // With no field definitions nothing is built. The method returns an empty layout
                // and leaves the row lists and the shared collections as they were.
                if (fDetails.Count > 0)
                {
                    // An empty record array still gets one row model, named Tbl1 with Row_ID 0, so
                    // the table shows a single blank entry.
                    if (recData.Count() == 0)
                    {
                        OTMTableRowDetails otmTbl = new OTMTableRowDetails
                        {
                            RowFields = fDetails,
                            Table_Name = "Tbl1",
                            Row_ID = "0"
                        };

                        switch (otmID)
                        {
                            case 1:
                                otm1Table.Clear();
                                otm1Table.Add(otmTbl);
                                break;
                            case 2:
                                otm2Table.Clear();
                                otm2Table.Add(otmTbl);
                                break;
                            case 3:
                                otm3Table.Clear();
                                otm3Table.Add(otmTbl);
                                break;
                            case 4:
                                otm4Table.Clear();
                                otm4Table.Add(otmTbl);
                                break;
                            case 5:
                                otm5Table.Clear();
                                otm5Table.Add(otmTbl);
                                break;
                            case 6:
                                otm6Table.Clear();
                                otm6Table.Add(otmTbl);
                                break;
                            case 7:
                                otm7Table.Clear();
                                otm7Table.Add(otmTbl);
                                break;
                            case 8:
                                otm8Table.Clear();
                                otm8Table.Add(otmTbl);
                                break;
                        }
                    }
                    else
                    {
                        // The chosen list is emptied before it is refilled, so rows from an
                        // earlier rebuild are not kept beside the new ones.
                        switch (otmID)
                        {
                            case 1:
                                otm1Table.Clear();
                                break;
                            case 2:
                                otm2Table.Clear();
                                break;
                            case 3:
                                otm3Table.Clear();
                                break;
                            case 4:
                                otm4Table.Clear();
                                break;
                            case 5:
                                otm5Table.Clear();
                                break;
                            case 6:
                                otm6Table.Clear();
                                break;
                            case 7:
                                otm7Table.Clear();
                                break;
                            case 8:
                                otm8Table.Clear();
                                break;
                        }
                        // Builds one row model per record. For three records this adds Tbl1/0,
                        // Tbl2/1 and Tbl3/2, so Table_Name counts from one while Row_ID counts
                        // from zero.
                        for (int i = 0; i < recData.Count(); i++)
                        {
                            // RowFields points at the same fDetails list for every row built here,
                            // so a change made through one row's list is seen by all of them.
                            OTMTableRowDetails otmTbl = new OTMTableRowDetails
                            {
                                RowFields = fDetails,
                                Table_Name = "Tbl" + (i + 1).ToString(),
                                Row_ID = i.ToString()
                            };

                            switch (otmID)
                            {
                                case 1:
                                    otm1Table.Add(otmTbl);
                                    break;
                                case 2:
                                    otm2Table.Add(otmTbl);
                                    break;
                                case 3:
                                    otm3Table.Add(otmTbl);
                                    break;
                                case 4:
                                    otm4Table.Add(otmTbl);
                                    break;
                                case 5:
                                    otm5Table.Add(otmTbl);
                                    break;
                                case 6:
                                    otm6Table.Add(otmTbl);
                                    break;
                                case 7:
                                    otm7Table.Add(otmTbl);
                                    break;
                                case 8:
                                    otm8Table.Add(otmTbl);
                                    break;
                            }
                        }
                    }
                    // itemCnt is captured by the template lambda below. Each run of the template
                    // passes the current count to BindTableContent as the row position and then
                    // increments it, so the value reflects how many cells have been built so far
                    // rather than the item being bound.
                    int itemCnt = 0;

                    // ClassId holds the table number as text, which is the value
                    // AllOTMTables.FindIndex matches on, here and on the next rebuild of this
                    // table. StyleId and Index are copied from the repeater being replaced.
                    RepeaterView rptDynamicTabl = new RepeaterView
                    {
                        HorizontalOptions = xamForms.LayoutOptions.FillAndExpand,
                        StyleId = rptTabl.StyleId,
                        ClassId = otmID.ToString(),
                        Index = rptTabl.Index
                    };

                    // The factory runs once for each cell the repeater creates, and everything
                    // built inside it belongs to that one cell.
                    rptDynamicTabl.ItemTemplate = new xamForms.DataTemplate(() =>
                    {
                        var stacklayout = new xamForms.StackLayout { HorizontalOptions = xamForms.LayoutOptions.FillAndExpand };

                        var delstackRow = new xamForms.StackLayout
                        {
                            Orientation = xamForms.StackOrientation.Horizontal,
                            HorizontalOptions = xamForms.LayoutOptions.FillAndExpand,
                            BackgroundColor = xamForms.Color.FromHex("c7dced")
                        };

                        // Each delete icon starts with ShowTblAddDelete as its visibility. Labels
                        // already recorded in delCntl when the check further down runs are
                        // switched again there.
                        var delCntrl = new MaterialLabel
                        {
                            HorizontalOptions = xamForms.LayoutOptions.Start,
                            VerticalOptions = xamForms.LayoutOptions.Center,
                            Padding = new xamForms.Thickness(5, 0),
                            Text = "\uF1F8",
                            FontFamily = (xamForms.OnPlatform<string>)xamForms.Application.Current.Resources["FontAwesomeSolid"],
                            TextColor = xamForms.Color.Red,
                            FontSize = 25,
                            IsVisible = ShowTblAddDelete
                        };
                        xamForms.TapGestureRecognizer tapGestureRecognizer = new xamForms.TapGestureRecognizer();
                        // Binding to "." makes the command parameter the cell's own binding
                        // context, so OnRowDelete receives the context of the tapped row rather
                        // than a fixed value.
                        tapGestureRecognizer.SetBinding(xamForms.TapGestureRecognizer.CommandParameterProperty, new xamForms.Binding("."));
                        tapGestureRecognizer.Tapped += OnRowDelete;
                        delCntrl.GestureRecognizers.Add(tapGestureRecognizer);
                        delstackRow.Children.Add(delCntrl);
                        delCntl.Add(delCntrl);

                        var lblStack = new xamForms.StackLayout { Padding = 10 };
                        var tblAttrLbl = new MaterialLabel
                        {
                            VerticalOptions = xamForms.LayoutOptions.CenterAndExpand,
                            FontSize = 18
                        };
                        // The title text comes from the CreateRowTitle converter applied to the
                        // cell's binding context, with the new repeater passed as the converter
                        // parameter.
                        tblAttrLbl.SetBinding(xamForms.Label.TextProperty, new xamForms.Binding(".", converter: new CreateRowTitle(), converterParameter: rptDynamicTabl));

                        lblStack.Children.Add(tblAttrLbl);
                        delstackRow.Children.Add(lblStack);
                        stacklayout.Children.Add(delstackRow);
                        // The final true argument and the shared otmCntlList and tblRows lists are
                        // the same for every row; only itemCnt differs between calls.
                        stacklayout.Children.Add(BindTableContent(fDetails, recData, itemCnt, otmCntlList, tblRows, true));
                        itemCnt++;

                        // The cell wraps the vertical stack, with the header row first and the
                        // field content below it.
                        var viewCell = new xamForms.ViewCell { View = stacklayout };
                        return viewCell;
                    });

                    // ItemsSource is the row list filled above, so the repeater shows exactly the
                    // rows just created.
                    switch (otmID)
                    {
                        case 1:
                            rptDynamicTabl.ItemsSource = otm1Table;
                            // Clear empties the list object the table held before, which also
                            // empties it for any other holder of that reference. The field then
                            // points at this call's otmCntlList.
                            tblControls.Otm1Cntls.Clear();
                            tblControls.Otm1Cntls = otmCntlList;
                            break;
                        case 2:
                            rptDynamicTabl.ItemsSource = otm2Table;
                            tblControls.Otm2Cntls.Clear();
                            tblControls.Otm2Cntls = otmCntlList;
                            break;
                        case 3:
                            rptDynamicTabl.ItemsSource = otm3Table;
                            tblControls.Otm3Cntls.Clear();
                            tblControls.Otm3Cntls = otmCntlList;
                            break;
                        case 4:
                            rptDynamicTabl.ItemsSource = otm4Table;
                            tblControls.Otm4Cntls.Clear();
                            tblControls.Otm4Cntls = otmCntlList;
                            break;
                        case 5:
                            rptDynamicTabl.ItemsSource = otm5Table;
                            tblControls.Otm5Cntls.Clear();
                            tblControls.Otm5Cntls = otmCntlList;
                            break;
                        case 6:
                            rptDynamicTabl.ItemsSource = otm6Table;
                            tblControls.Otm6Cntls.Clear();
                            tblControls.Otm6Cntls = otmCntlList;
                            break;
                        case 7:
                            rptDynamicTabl.ItemsSource = otm7Table;
                            tblControls.Otm7Cntls.Clear();
                            tblControls.Otm7Cntls = otmCntlList;
                            break;
                        case 8:
                            rptDynamicTabl.ItemsSource = otm8Table;
                            tblControls.Otm8Cntls.Clear();
                            tblControls.Otm8Cntls = otmCntlList;
                            break;
                    }

                    // Finds the slot whose current repeater has the same ClassId text as otmID. If
                    // none matches, FindIndex returns -1 and the assignment below throws, so
                    // control goes to the catch and an empty layout is returned.
                    int tblIndex = AllOTMTables.FindIndex(x => x.ClassId == otmID.ToString());
                    AllOTMTables[tblIndex] = null;
                    // AllTblControls is indexed from zero, so table number 3 uses slot 2. The old
                    // row list is emptied before tblRows replaces it.
                    AllTblControls[otmID - 1].Clear();
                    AllOTMTables[tblIndex] = rptDynamicTabl;
                    AllTblControls[otmID - 1] = tblRows;
                    // The repeater is the first child of the returned layout, ahead of the
                    // optional Add New button and the footer.
                    tblStkLayout.Children.Add(rptDynamicTabl);

                    // anyTableFieldEditable was set to false at the start of this method, so only
                    // ShowTblAddDelete decides this here unless something changes it while the
                    // method runs.
                    if (anyTableFieldEditable || ShowTblAddDelete)
                    {
                        var btnAddNewRow = new xamForms.Button
                        {
                            Text = "Add New",
                            WidthRequest = 100,
                            BackgroundColor = xamForms.Color.FromHex("#E52020"),
                            TextColor = xamForms.Color.White,
                        };
                        btnAddNewRow.Clicked += OnAddNewRow;
                        // The repeater is stored as the button's CommandParameter, so the click
                        // handler can reach the table the button belongs to.
                        btnAddNewRow.CommandParameter = rptDynamicTabl;
                        tblStkLayout.Children.Add(btnAddNewRow);

                        // When rows can be added or deleted, every delete icon recorded so far is
                        // shown.
                        if (delCntl.Count > 0)
                        {
                            for (int i = 0; i < delCntl.Count; i++)
                                delCntl[i].IsVisible = true;
                        }
                    }
                    else
                    {
                        // Otherwise every recorded delete icon is hidden.
                        if (delCntl.Count > 0)
                        {
                            for (int i = 0; i < delCntl.Count; i++)
                                delCntl[i].IsVisible = false;
                        }
                    }
                    // The footer is built from the same field definitions and is the last child of
                    // the layout.
                    tblStkLayout.Children.Add(CreateFooterContent(fDetails));
                }
                IsBusy = false;
            }
            catch (Exception) { IsBusy = false; }
            // On the path with no field definitions, or after a caught exception before the
            // repeater was added, the returned layout has no children.
            return tblStkLayout;
        }
    }
}
