using System.Collections;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    /// <summary>
    /// One section of an AccordionView: a title that, when tapped, shows or hides the section's
    /// views. The items of ItemsSource are ready-made views and are added as they are, so the
    /// item template is not used. Opening a section scrolls it to the top of the accordion.
    /// </summary>
    public class AccordionSectionView : StackLayout
    {
        private readonly Label header = new Label { FontSize = 18, Padding = new Thickness(10), BackgroundColor = Color.FromHex("#c7dced") };
        private readonly StackLayout content = new StackLayout { IsVisible = false };

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(AccordionSectionView),
            propertyChanged: (b, o, n) => ((AccordionSectionView)b).header.Text = (string)n);
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(AccordionSectionView),
            propertyChanged: (b, o, n) => ((AccordionSectionView)b).Populate());
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public AccordionSectionView(DataTemplate itemTemplate, ScrollView parent)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                content.IsVisible = !content.IsVisible;
                if (content.IsVisible)
                    parent.ScrollToAsync(this, ScrollToPosition.Start, true);
            };
            header.GestureRecognizers.Add(tap);
            Children.Add(header);
            Children.Add(content);
        }

        private void Populate()
        {
            content.Children.Clear();
            foreach (View view in ItemsSource ?? new View[0])
                content.Children.Add(view);
        }
    }
}
