/*
 * Groups report entries for display: an icon and name head an observable collection of
 * ReportsListModel rows, which notifies bound views when items are added or removed.
 */
using System;
using System.Collections.ObjectModel;

namespace ZalriTix.Models
{
    public class Reports
    {
        public String Icon { get; set; }
        public String Name { get; set; }
        public ObservableCollection<ReportsListModel> RptItems { get; set; }
    }
}
