using System.ComponentModel;
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using ZalriTix.Services;
using ZalriTix.Views;
using DownloadManager;
using Newtonsoft.Json.Linq;
using TEditor;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Forms.UI.Dialogs;
using static System.Net.Mime.MediaTypeNames;

namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
    }
}
