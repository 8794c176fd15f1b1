/*
 * Builds the comments panel of a record's detail view in code: a list of comment bubbles above a
 * row holding a text entry and a send button. The entry and button bind to this view model's
 * CommentText and AddCommand. The list shows a Cmt collection that is created fresh on each call,
 * so comments appear only once they are added to Cmt afterwards. Each row chooses its side and
 * colors by comparing the comment's author with Username. If an exception is thrown while
 * building, IsBusy is cleared and the padded outer layout is returned without content.
 */
using ZalriTix.Models;
using ZalriTix.Services;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using XF.Material.Forms;
using XF.Material.Forms.UI;
using XF.Material.Forms.UI.Dialogs;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public StackLayout NewCommentsList()
        {
            StackLayout MainLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15),
            };

            try
            {
                StackLayout layoutMain = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand };
                
                StackLayout layoutViewSpace = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand };
                
                StackLayout layoutAddComment = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
                Entry txtComment = new Entry() { Placeholder = "Enter comment here", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

                ImageButton btnsubmit = new ImageButton()
                {
                    Source = "send.png",
                    HeightRequest = 35,
                    WidthRequest = 35,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                // The binding source is set explicitly to this view model, so it does not depend
                // on the page's BindingContext. Entry.Text binds two-way by default, so typed text
                // flows into CommentText.
                txtComment.SetBinding(Entry.TextProperty, new Binding("CommentText", BindingMode.Default, null, null, null, this));
                btnsubmit.SetBinding(ImageButton.CommandProperty, new Binding("AddCommand", BindingMode.Default, null, null, null, this));
               
                layoutAddComment.Children.Add(txtComment);
                layoutAddComment.Children.Add(btnsubmit);

                // Every call replaces Cmt with an empty collection, so comments held by an earlier
                // collection no longer reach the new list.
                Cmt = new ObservableCollection<CommentFields>();

                var lstcmtfields = new ListView()
                {
                    ItemsSource = Cmt,
                    SeparatorVisibility = SeparatorVisibility.None,
                    HasUnevenRows = true,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        // The cell content is built from the comment the list assigns as the
                        // cell's binding context, so creation order and reuse do not matter.
                        ViewCell viewcell = new ViewCell();
                        // The handler rebuilds the whole cell view each time the context changes,
                        // so a recycled cell shows its new comment rather than the old one.
                        viewcell.BindingContextChanged += (s, e) =>
                        {
                        CommentFields cf = viewcell.BindingContext as CommentFields;
                        // A context that is not a CommentFields, such as null while a cell is
                        // detached, leaves the cell's current view untouched.
                        if (cf == null) return;
                            
                        StackLayout viewStack = new StackLayout() { Orientation = StackOrientation.Horizontal };

                        MaterialCard gridview = new MaterialCard()
                        {
                            Padding = new Thickness(10)
                        };
                        StackLayout innerStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

                        //-- CONTROLS

                        MaterialLabel mdlUserFrom = new MaterialLabel() { FontSize = 16, Text = cf.User_Name, FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliMedium") };
                        MaterialLabel mdlComment = new MaterialLabel() { FontSize = 16, FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliMedium") };
                        MaterialLabel mdlDate = new MaterialLabel() { FontSize = 13, FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular") };
                        mdlComment.Text = cf.Comments;
                        mdlUserFrom.Text = cf.User_Name;
                        mdlDate.Text = cf.Date;

                        // This fixed 70-unit spacer sits on the opposite side from the bubble, so
                        // bubbles never stretch across the full width.
                        StackLayout layoutRowSpacer = new StackLayout { WidthRequest = 70 };

                        //-- LOGIC
                        if (cf.User_Name != Username)
                        {
                            // Comments whose author differs from Username get a primary-colored
                            // card with white text. The spacer goes after the card, so the bubble
                            // hugs the left edge. The comparison is exact and case-sensitive.
                            gridview.BackgroundColor = Material.GetResource<Color>("Material.Color.Primary");
                            mdlUserFrom.TextColor = Color.White;
                            mdlComment.TextColor = Color.White;
                            mdlDate.TextColor = Color.White;

                            innerStack.Children.Add(mdlUserFrom);
                            innerStack.Children.Add(mdlComment);
                            innerStack.Children.Add(mdlDate);
                            
                            gridview.Content = innerStack;

                            viewStack.Children.Add(gridview);
                            viewStack.Children.Add(layoutRowSpacer);
                        }
                        else
                        {
                            // The user's own comments keep the card's default background and dark
                            // text. The card is pushed to the end with the spacer placed before
                            // it, so the bubble sits on the right.
                            gridview.HorizontalOptions = LayoutOptions.EndAndExpand;
                            mdlUserFrom.TextColor = Material.GetResource<Color>("Material.Color.Primary");
                            mdlComment.TextColor = Color.Black;
                            mdlDate.TextColor = Color.Black;

                            innerStack.Children.Add(mdlUserFrom);
                            innerStack.Children.Add(mdlComment);
                            innerStack.Children.Add(mdlDate);

                            gridview.Content = innerStack;

                            viewStack.Children.Add(layoutRowSpacer);
                            viewStack.Children.Add(gridview);
                        }
                        viewcell.View = viewStack;
                        };

                        return viewcell;
                    })
                };

                // Clearing the selection raises ItemSelected again with null, which simply sets
                // null once more. Rows therefore never stay highlighted after a tap.
                lstcmtfields.ItemSelected += (sender, e) =>
                {
                    ((ListView)sender).SelectedItem = null; //make default unselected.
                };

                layoutViewSpace.Children.Add(lstcmtfields);

                // Read-only forms still list existing comments but hide the entry and send row, so
                // no new comment can be submitted from this panel.
                if (IsReadonlyForm)
                {
                    layoutAddComment.IsVisible = false;
                }

                layoutMain.Children.Add(layoutViewSpace);
                layoutMain.Children.Add(layoutAddComment);

                MainLayout.Children.Add(layoutMain);
            }
            catch (Exception) { IsBusy = false; }

            // On success the outer layout holds the list and entry row; after a caught exception
            // it is returned empty.
            return MainLayout;
        }
    }
}
