// Stands in for DLToolkit's FlowListView: a ListView whose rows are built from FlowColumnTemplate
// (a View or ViewCell template, or a selector) for each item of FlowItemsSource, one item a row.
// A tapped row, or the host's SendFlowItemTapped(item), raises FlowItemTapped.
using System;
using System.Collections;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty = BindableProperty.Create(nameof(FlowItemsSource),
            typeof(IEnumerable), typeof(FlowListView), null, propertyChanged: (b, o, n) => ((FlowListView)b).ItemsSource = (IEnumerable)n);

        public FlowListView()
        {
            ItemTemplate = new DataTemplate(() => new FlowCell(this));
            ItemTapped += (s, e) => SendFlowItemTapped(e.Item);
        }

        public IEnumerable FlowItemsSource { get => (IEnumerable)GetValue(FlowItemsSourceProperty); set => SetValue(FlowItemsSourceProperty, value); }
        public int FlowColumnCount { get; set; } = 1;
        public DataTemplate FlowColumnTemplate { get; set; }
        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        public void SendFlowItemTapped(object item) => FlowItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, (FlowItemsSource as IList)?.IndexOf(item) ?? -1));

        class FlowCell : ViewCell
        {
            readonly FlowListView owner;
            public FlowCell(FlowListView owner) => this.owner = owner;

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                var template = owner.FlowColumnTemplate is DataTemplateSelector s ? s.SelectTemplate(BindingContext, owner) : owner.FlowColumnTemplate;
                var content = BindingContext == null ? null : template?.CreateContent();
                View = content is ViewCell cell ? cell.View : content as View;
            }
        }
    }
}
