/*
 * Builds one lookup request from the current record's values and passes the server's answer on for
 * lookup handling. FnLookupAll reads FieldDetails to find the table of tracked lookup fields,
 * takes those fields' values from the first row of RecordDetails and sends them to
 * welbevikServ.GetAllLookUpValues. A non-empty result goes to FnlookupIntermediate, and IsBusy is
 * set for the whole call.
 */
using ZalriTix.Helpers;
using ZalriTix.Services;
using ZalriTix.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;


namespace ZalriTix.ViewModels
{
    public partial class RecordDetailsViewModel : INotifyPropertyChanged
    {
        public async Task FnLookupAll()
        {
            try
            {
                IsBusy = true;

                string Req = "", Req_ = "";
                JObject fields = JObject.Parse(FieldDetails.ToString());
                var NoLkup = fields["Table1"].Count();
                var Adults = "Table";
                // The tracked-lookup table's index follows from Table1's row count: with 3 rows it
                // is 2+3+3 = 8, so "Table8" is read.
                var NoAdults = 2 + NoLkup + 3;
                var TabAdults = Adults + NoAdults;
                var TrackLkup = fields[TabAdults];

                var RecDetails = JObject.Parse(RecordDetails.ToString())["Table"];
                if (TrackLkup.Count() > 0)
                {
                    for (int j = 0; j < TrackLkup.Count(); j++)
                    {
                        var tab = TrackLkup[j]["Field"].ToString();
                        // A comma-separated field list yields comma-joined values and a single
                        // field yields one value, each group ending in "|!". For example, fields
                        // "A,B" then "C" with values 1, 2 and 3 give "1,2|!3|!".
                        var arr = tab.Split(',');
                        if (arr.Length > 1)
                        {
                            for (int i = 0; i < arr.Length; i++)
                            {
                                Req_ += RecDetails[0][arr[i]].ToString() + ",";
                            }
                            Req_ = Req_.TrimEnd(',') + "|!";
                        }
                        else
                        {
                            Req_ += RecDetails[0][tab].ToString() + "|!";
                        }
                    }
                }

                Req = commfns.FnTrimParameter(Req);
                Req_ = commfns.FnTrimParameter(Req_);

                var LooKup = await welbevikServ.GetAllLookUpValues(Req_, GroupID, Req, Client, Username);
                // A null result, or one whose text is "error" or "null", is skipped without
                // parsing.
                if (LooKup != null && LooKup.ToString() != "error" && LooKup.ToString() != "null")
                {
                    JObject ans = JObject.Parse(LooKup.ToString());
                    if (ans["Table"].Count() > 0)
                    {
                        FnlookupIntermediate(ans, null);
                    }
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                // Any exception ends the call here, and only the busy flag is reset.
                IsBusy = false;
            }
        }
    }
}
