using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    /// <summary>
    /// Stacks one view per ItemsSource entry, made from ItemTemplate (a ViewCell's View is taken
    /// out of its cell) with the entry as BindingContext. Each set of ItemsSource, the same
    /// collection included, brings the rows in line with it: rows of entries gone are removed and
    /// new entries get a row at their place, so the template runs once per entry, in entry order.
    /// Index is the position of the form section it shows.
    /// </summary>
    public class RepeaterView : StackLayout
    {
        public int Index { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        private IEnumerable itemsSource;
        public IEnumerable ItemsSource { get => itemsSource; set { itemsSource = value; Sync(); } }

        private void Sync()
        {
            var items = ItemsSource?.Cast<object>().ToList() ?? new System.Collections.Generic.List<object>();
            foreach (var row in Children.Where(v => !items.Contains(v.BindingContext)).ToList())
                Children.Remove(row);
            for (int i = 0; i < items.Count && ItemTemplate != null; i++)
            {
                if (i < Children.Count && Children[i].BindingContext == items[i])
                    continue;
                var content = ItemTemplate.CreateContent();
                var view = content is ViewCell cell ? cell.View : (View)content;
                view.BindingContext = items[i];
                Children.Insert(i, view);
            }
            while (Children.Count > items.Count)
                Children.RemoveAt(items.Count);
        }
    }
}
