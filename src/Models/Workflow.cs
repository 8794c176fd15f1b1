/*
 * Groups workflow entries for display. WorkflowModel places an icon and name over an observable
 * collection of WFList rows. Each WFList carries template, department and group identifiers and
 * names, plus Initiate, Triggered and Flag as strings, and takes its own background color when
 * created.
 */
using System;
using System.Collections.ObjectModel;
using ZalriTix.Helpers;
using Xamarin.Forms;

namespace ZalriTix.Models
{
    public class WorkflowModel
    {
        public String Icon { get; set; }
        public String Name { get; set; }
        public ObservableCollection<WFList> WFProp { get; set; }
    }
    public class WFList
    {
        /// <summary>
        /// The initializer runs once per instance and reads Helpers.RandomColors.RandomColor at
        /// construction. The private setter keeps outside code from changing the color afterwards.
        /// </summary>
        public Color BGColor { get; private set; } = Helpers.RandomColors.RandomColor;
        public string Temp_ID
        {
            get;
            set;
        }
        public string Dept_ID
        {
            get;
            set;
        }
        public string Dept_Name
        {
            get;
            set;
        }
        public string Disp_Name
        {
            get;
            set;
        }
        public string Group_ID
        {
            get;
            set;
        }
        public string Group_Name
        {
            get;
            set;
        }
        public string Initiate
        {
            get;
            set;
        }
        public string Triggered
        {
            get;
            set;
        }
        public string Flag
        {
            get;
            set;
        }
    }
}
