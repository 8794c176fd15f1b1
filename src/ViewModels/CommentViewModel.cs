/*
 * Backs a comment list for one record. Adding a comment is optimistic: the new entry is appended
 * to the caller's collection at once and taken back out if the insert call reports failure.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ZalriTix.Models;
using ZalriTix.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZalriTix.ViewModels
{
    public class CommentViewModel : BaseViewModel
    {
        private readonly IWelbevikService welbevikServ;
        private ObservableCollection<CommentFields> cmt;
        private string commentText;

        public ICommand AddCommand { get; set; }

        public ObservableCollection<CommentFields> Cmt
        {
            get => cmt;
            set
            {
                cmt = value;
                OnPropertyChanged(nameof(Cmt));
            }
        }

        public string CommentText
        {
            get => commentText;
            set
            {
                commentText = value;
                OnPropertyChanged(nameof(CommentText));
            }
        }
        /// <summary>
        /// cmtList is kept by reference, so additions and removals here are seen by whoever passed
        /// it in; strGrpID and strRecID identify the target of every insert.
        /// </summary>
        public CommentViewModel(ObservableCollection<CommentFields> cmtList, IWelbevikService wfService,
             string strGrpID, string strRecID)
        {
            this.Cmt = cmtList;
            this.welbevikServ = wfService;

            var strUserName = Preferences.Get("UserName", string.Empty);
            AddCommand = new Command(async ()=>
            {
                // The placeholder id "0" and the device's local time are what the list shows until
                // it is reloaded.
                var newComment = new CommentFields() { Comment_ID = "0", Comments = CommentText, User_Name = strUserName, Date = DateTime.Now.ToString() };

                Cmt.Add(newComment);
                var userName = strUserName;
                // InsertComment returns null when the request or its reply fails; it does not throw.
                if (await welbevikServ.InsertComment(strRecID, strGrpID, newComment.Comments, userName) == null)
                {
                    Cmt.Remove(newComment);
                    return;
                }
                // The text box is cleared only after success, so on failure the typed text stays
                // for another attempt.
                CommentText = string.Empty;
            });
        }
    }
}
