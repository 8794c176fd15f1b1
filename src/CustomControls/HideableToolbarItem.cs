/*
 * Makes a toolbar item showable and hidable by adding it to, or removing it from, the ToolbarItems
 * of the page held in Parent whenever IsVisible changes. Parent must be assigned for anything to
 * happen. The constructor applies the starting IsVisible once, after a short delay that gives the
 * creator time to set Parent.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    public class HideableToolbarItem:ToolbarItem
    {
        public HideableToolbarItem()
        {
          
            InitVisibility();
        }
        public ContentPage Parent { get; set; }
        private async void InitVisibility()
        {
            await Task.Delay(100);
            OnIsVisibleChanged(this, false, IsVisible);
        }

        /// <summary>
        /// Defaults to false, so an item whose Parent is set but whose IsVisible never is gets
        /// removed by the delayed startup call.
        /// </summary>
        public static BindableProperty IsVisibleProperty =
            BindableProperty.Create<HideableToolbarItem, bool>(
                o => o.IsVisible,
                false, propertyChanged: OnIsVisibleChanged);

        public bool IsVisible
        {
            get
            {
                return (bool)GetValue(IsVisibleProperty);
            }
            set
            {
                SetValue(IsVisibleProperty, value);
            }
        }

        static void OnIsVisibleChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            var control = bindable as HideableToolbarItem;
          

            // Without a page there is no toolbar to change, so the value is only stored; the
            // delayed call from the constructor applies it if Parent is set by then.
            if (control.Parent == null) return;


            var items = ((Page)control.Parent).ToolbarItems;

            // The Contains checks turn a repeated setting of the same value into a no-op, so the
            // item is never added twice.
            if (newvalue && !items.Contains(control))
            {
                items.Add(control);
            }
            else if (!newvalue && items.Contains(control))
            {
                items.Remove(control);
            }
        }
    }
}
