/*
 * Shows a scrollable vertical stack with one section view per item of a bound list. Assigning
 * ItemsSource stores the value, which fires the static change callback that rebuilds the stack,
 * and then raises PropertyChanged. Each rebuild clears the stack and creates a fresh
 * AccordionSectionView from Template for every item, in list order, with that item as its binding
 * context.
 */
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    public class AccordionView : ScrollView, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public DataTemplate Template { get; set; }
        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set
            {
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                "ItemsSource",
                typeof(IList),
                typeof(AccordionSectionView),
                propertyChanged: PopulateList);

        private readonly StackLayout _layout = new StackLayout
        {
            //Remove this if you don't wan't a line between cells
            Spacing = 1
        };

        public AccordionView(DataTemplate itemTemplate)
        {
            // The caller's item template is not used directly: each created section is given it
            // along with this view, so every row comes from AccordionSectionView.
            Template = new DataTemplate(() =>
            {
                return new AccordionSectionView(itemTemplate, this);
            });


            Content = _layout;
        }

        private void PopulateList()
        {
            // Clearing before the null check means that assigning null leaves an empty stack
            // rather than stale sections.
            _layout.Children.Clear();

            if (ItemsSource == null)
                return;

            foreach (var item in ItemsSource)
            {
                var view = (View)Template.CreateContent();
                view.BindingContext = item;
                _layout.Children.Add(view);
            }
        }

        private static void PopulateList(BindableObject bindable, object oldValue, object newValue)
        {
            // This is a reference comparison, so assigning the same list instance again does not
            // rebuild, and changes made inside that list stay unseen.
            if (oldValue == newValue)
                return;

            var accordionView = (AccordionView)bindable;
            accordionView.PopulateList();
        }
    }
}
