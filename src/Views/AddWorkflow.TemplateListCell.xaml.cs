/*
 * Builds the row template for a list in the add-workflow page. Each row is a shadowed frame
 * holding the bound Name text and a glyph drawn in an icon font. The frame's background color
 * comes from a converter fed that same Name. Resources are looked up through FindResource, page
 * first, then application.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalriTix.Views
{
    public partial class AddWorkflow : ContentPage
    {
        private DataTemplate CreateTemplateItemTemplate()
        {
            // The factory runs for each cell created, so every row gets its own views and repeats
            // the resource lookups.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontSize = 17,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.White
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var arrowLabel = new Label
                {
                    Text = "\uF105",
                    FontFamily = FindResource("FontAwesomeSolid") as string,
                    FontSize = 30,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                var content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                content.Children.Add(nameLabel);
                content.Children.Add(arrowLabel);

                var frame = new Frame
                {
                    Margin = new Thickness(10, 5),
                    HeightRequest = 45,
                    HasShadow = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = content
                };
                // The color is derived from the Name text by the converter; if that resource is
                // absent, the binding carries no converter.
                frame.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("Name", converter: FindResource("CreateRandomColor") as IValueConverter));

                return new ViewCell { View = frame };
            });
        }

        private object FindResource(string key)
        {
            // Page resources shadow application resources with the same key; a key found in
            // neither returns null instead of throwing.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
