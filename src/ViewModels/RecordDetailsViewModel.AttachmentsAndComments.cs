/*
 * Builds the attachments and comments sections of a record's detail view in code, and fetches the
 * record and field data they draw on. GetRecordDetails stores the record in RecordDetails.
 * AttachmentsList reads that record's "Table4" array into the shared Att collection and renders it
 * through CreateAttachmentsList. LoadUploadedFiles refills the same collection from a given token
 * and swaps the result into stAttachment. CreateCommentsPage rebuilds Cmt and CmtLayout from a
 * supplied list. Both fetch methods use the IsBusy flag as a guard, and the attachment builders
 * clear that flag when they fail.
 */
using System;
using System.Collections.Generic;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZalriTix.Models;
using System.ComponentModel;
using ZalriTix.Views;
using XF.Material.Forms;
using XF.Material.Forms.UI;
using ZalriTix.Services;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.Resources;
using System.Collections.ObjectModel;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        #region Attachments 
        public StackLayout AttachmentsList()
        {
            // This empty layout with padding 15 is what the caller gets when the section is hidden
            // or when parsing fails before the list is built.
            StackLayout attachmentsPage = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15),
            };
            try
            {
                // When the section is hidden, Att is left untouched and the empty layout is
                // returned.
                if (isAttachmentsVisibile)
                {
                    // Att is cleared first so that a reload replaces the old entries instead of
                    // appending to them. If parsing then throws, Att stays empty.
                    Att.Clear();
                    string files = string.Empty;
                    List<AttachmentFields> Att1 = new List<AttachmentFields>();
                    // RecordDetails is round-tripped through its JSON text. If the "Table4" key is
                    // missing, the indexer gives null and ToString throws, so control lands in the
                    // catch.
                    files = JObject.Parse(RecordDetails.ToString())["Table4"].ToString();
                    // With NullValueHandling.Ignore, properties whose JSON value is null keep
                    // their default values instead of being assigned.
                    Att1 = JsonConvert.DeserializeObject<List<AttachmentFields>>(files, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                    foreach (var item in Att1)
                    {
                        Att.Add(item);
                    }
                    // The built list replaces the default layout, so the padding of 15 no longer
                    // applies and CreateAttachmentsList's own padding of 5 is used instead.
                    attachmentsPage = CreateAttachmentsList();

                }
            }

            catch (Exception e)
            {
                // Failures are swallowed. Only the busy flag is cleared, and the caller receives
                // whatever layout existed at that point.
                IsBusy = false;
            }
            return attachmentsPage;

        }


        /// <summary>
        /// Uses the same parsing as AttachmentsList, but reads from the supplied token and writes
        /// the result into stAttachment instead of returning it, so the visible section refreshes
        /// in place.
        /// </summary>
        public void LoadUploadedFiles(JToken data)
        {
            try
            {

                Att.Clear();
                string files = string.Empty;
                List<AttachmentFields> Att1 = new List<AttachmentFields>();
                files = data.ToString();
                Att1 = JsonConvert.DeserializeObject<List<AttachmentFields>>(files, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
                foreach (var item in Att1)
                {
                    Att.Add(item);
                }
                // This line is reached only when deserialization succeeds. On a failure Att has
                // already been cleared, but the old content stays on screen.
                stAttachment.Content = CreateAttachmentsList();
            }
            catch (Exception e)
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Renders only what is already in Att and does no parsing, so callers must fill Att before
        /// calling this.
        /// </summary>
        public StackLayout CreateAttachmentsList()
        {
            StackLayout aPage = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5),
            };

            StackLayout Main = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };
            // Read-only forms omit the button, which removes the only way this view opens
            // FileUploader.
            if (!IsReadonlyForm)
            {
                MaterialButton AddAtt = new MaterialButton()
                {
                    Text = "Add Files",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                AddAtt.Clicked += (s, e) =>
                {

                    // The modal receives this view model together with EncStatus and EncKey. The
                    // push is not awaited, so the handler returns before the page appears.
                    _navigationService.PushModalAsync(new FileUploader(this, "common", EncStatus, EncKey));
                    return;
                };
                Main.Children.Add(AddAtt);
            }

            StackLayout noData = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            noData.Children.Add(new MaterialLabel
            {
                Text = "No Attachments",
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Material.GetResource<Color>("Material.Color.PrimaryVariant"),
                FontFamily = Material.GetResource<OnPlatform<string>>("FontFamily.MuliRegular")

            });
            try
            {
                // A null or empty Att shows the "No Attachments" label instead of the file list.
                if (Att != null && Att.Count > 0)
                {
                    aPage.Children.Add(new FileAttachments(Att, RecordID, GroupID, EncStatus, EncKey));
                }
                else
                {
                    aPage.Children.Add(noData);
                }
                Main.Children.Add(aPage);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                // If building fails, Main may lack aPage but still carries the Add Files button.
                return Main;
            }
            return Main;
        }
        #endregion
        #region Comments
        /// <summary>
        /// Stores the new layout in CmtLayout as well as returning it, so each call replaces both
        /// the previous layout and the previous Cmt.
        /// </summary>
        public StackLayout CreateCommentsPage(List<CommentFields> lsCmt)
        {
            this.CmtLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15),
            };
            try
            {
                //parent Page
                StackLayout cmtPage = new StackLayout

                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                StackLayout Comments = new StackLayout
                {
                    Padding = new Thickness(5, 5, 5, 50),
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                StackLayout CommentBox = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };

                Entry txtComment = new Entry
                {
                    Placeholder = "Enter comments here",
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                ImageButton SendImg = new ImageButton
                {

                    Source = "send.png",
                    WidthRequest = 35,
                    HeightRequest = 35,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.End,

                };
                // Entry.Text binds two-way by default, so typing updates CommentText, and the send
                // button's AddCommand can read that value from the view model.
                txtComment.SetBinding(Entry.TextProperty, new Binding("CommentText", source: this));
                SendImg.SetBinding(ImageButton.CommandProperty, new Binding("AddCommand", source: this));

                CommentBox.Children.Add(txtComment);
                CommentBox.Children.Add(SendImg);

                // Cmt is rebuilt from lsCmt. A null lsCmt throws here, and the catch then returns
                // CmtLayout with no content.
                Cmt = new ObservableCollection<CommentFields>();
                foreach (var item in lsCmt)
                {
                    Cmt.Add(item);
                }

                StackLayout cmtListTemp = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                // An empty list adds no bubbles and no placeholder text, while the input row is
                // still shown.
                if (lsCmt.Count > 0)
                {
                    for (int i = 0; i < Cmt.Count; i++)
                    {
                        var comment = cmt[i];
                        StackLayout cmtPageTemp = new StackLayout { Orientation = StackOrientation.Horizontal };
                        MaterialCard cmtContent = new MaterialCard { Padding = new Thickness(10) };
                        StackLayout cmtList = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
                        MaterialLabel UserName = new MaterialLabel { FontSize = 16.0 };
                        MaterialLabel Comment = new MaterialLabel { FontSize = 16.0 };
                        MaterialLabel Date = new MaterialLabel { FontSize = 13.0 };
                        Comment.Text = comment.Comments;
                        UserName.Text = comment.User_Name;
                        Date.Text = comment.Date;
                        StackLayout spacing = new StackLayout { WidthRequest = 70 };
                        // The check is exact, case-sensitive string equality: "user1" against
                        // Username "User1" counts as another user. Other users' comments get a
                        // primary-colored card with white text, placed before the 70-wide spacer
                        // so the card sits on the left.
                        if (comment.User_Name != Username)
                        {
                            cmtContent.BackgroundColor = Material.GetResource<Color>("Material.Color.Primary");
                            UserName.TextColor = Color.White;
                            Comment.TextColor = Color.White;
                            Date.TextColor = Color.White;

                            cmtList.Children.Add(UserName);
                            cmtList.Children.Add(Comment);
                            cmtList.Children.Add(Date);
                            cmtContent.Content = cmtList;
                            cmtPageTemp.Children.Add(cmtContent);
                            cmtPageTemp.Children.Add(spacing);
                        } else
                        {
                            // For the current user's own comments, the card uses EndAndExpand and
                            // the spacer is added first, which pushes the plain card to the right.
                            // The name is shown in the primary color and the rest in black.
                            cmtContent.HorizontalOptions = LayoutOptions.EndAndExpand;
                            UserName.TextColor = Material.GetResource<Color>("Material.Color.Primary");
                            Comment.TextColor = Color.Black;
                            Date.TextColor = Color.Black;
                            cmtList.Children.Add(UserName);
                            cmtList.Children.Add(Comment);
                            cmtList.Children.Add(Date);
                            cmtContent.Content = cmtList;
                            cmtPageTemp.Children.Add(spacing);
                            cmtPageTemp.Children.Add(cmtContent); 
                        }
                        cmtListTemp.Children.Add(cmtPageTemp);
                    }
                }
                Comments.Children.Add(cmtListTemp);

                // On read-only forms the input row is hidden rather than removed, so its bindings
                // stay attached.
                if (IsReadonlyForm)
                {
                    CommentBox.IsVisible = false;
                }
                cmtPage.Children.Add(Comments);
                cmtPage.Children.Add(CommentBox);
                this.CmtLayout.Children.Add(cmtPage);
            }
            catch (Exception ex)
            {

            }
            return this.CmtLayout;
        }

        #endregion
        /// <summary>
        /// If IsBusy is already set, for example while GetRecordDetails is running, this call does
        /// nothing and FieldDetails keeps its earlier value.
        /// </summary>
        public async Task GetGroupFields(string strGrpID)
        {
            try
            {
                if (!IsBusy)
                {

                    IsBusy = true;
                    string timeZone = Preferences.Get("TimeZoneName", string.Empty);
                    // A RecordID of "0" marks a new record and is sent as NewForm "1". Any other
                    // id sends "0".
                    string NewForm = (RecordID == "0") ? "1" : "0";
                    object fields = await welbevikServ.GetFieldDetails(Client, Username, strGrpID, NewForm, "0", timeZone,DeptID);
                    // Deserializing to object makes Newtonsoft return a JObject or JArray rather
                    // than a typed model, so later code reads the result as JSON.
                    FieldDetails = JsonConvert.DeserializeObject<object>(fields.ToString(), new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                // Network and parse failures both show the same alert, and FieldDetails is left
                // unchanged.
                await MaterialDialog.Instance.AlertAsync("Unable to get record data. Please check your internet connection and try again.", "Welbevik Alert", "OK");
            }
        }

        /// <summary>
        /// The RecordDetails value set here is the source of AttachmentsList's "Table4" data, so
        /// this call must finish before that section is built.
        /// </summary>
        public async Task GetRecordDetails(string strGrpID, string strRecID)
        {
            try
            {
                if (!IsBusy)
                {
                    IsBusy = true;
                    string timeZone = Preferences.Get("TimeZoneName", string.Empty);
                    object res = await welbevikServ.GetRecordDetails(Client, Username, strGrpID, strRecID, "0", timeZone, DateFormat);
                    // The tracking call is awaited before RecordDetails is assigned. If tracking
                    // throws, the fetched record is discarded and the connection alert is shown
                    // instead.
                    await tracker.Track(Username, Client, "Getting record details", DeptName + " - Record id - " + strRecID);
                    RecordDetails = JsonConvert.DeserializeObject<object>(res.ToString(), new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await MaterialDialog.Instance.AlertAsync("Unable to get record data. Please check your internet connection and try again.", "Welbevik Alert", "OK");
            }
        }

    }
}
