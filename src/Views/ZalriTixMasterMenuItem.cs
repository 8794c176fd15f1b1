/*
 * Holds data for one menu entry; the master page matches on its Title and creates its TargetType.
 */
using System;
using Xamarin.Forms;
namespace ZalriTix.Views
{
    public class ZalriTixMasterMenuItem
    {
        public ZalriTixMasterMenuItem()
        {
            // Default target, used until TargetType is assigned.
            TargetType = typeof(ZalriTixMasterDetail);
        }
        public int Id { get; set; }
        public string Icon { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public Type TargetType { get; set; }
    }
}
