// Stands in for the CardsView package (PanCardView): a view that shows the card built from
// ItemTemplate for the item at SelectedIndex (a cover flow: every card), followed by its child
// views (the indicators).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using PanCardView.Processors;

namespace PanCardView
{
    [ContentProperty(nameof(Children))]
    public class CardsView : ContentView
    {
        static void Changed(BindableObject b, object o, object n) => ((CardsView)b).Show();
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(CardsView), null, propertyChanged: Changed);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CardsView), null, propertyChanged: Changed);
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CardsView), 0, BindingMode.TwoWay, propertyChanged: Changed);
        /// <summary>
        /// SlideShowDuration has no effect in this stub, whereas in PanCardView a positive value
        /// turns to the next card on a timer.
        /// </summary>
        public static readonly BindableProperty SlideShowDurationProperty = BindableProperty.Create(nameof(SlideShowDuration), typeof(int), typeof(CardsView), 0);
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public int SlideShowDuration { get => (int)GetValue(SlideShowDurationProperty); set => SetValue(SlideShowDurationProperty, value); }

        public IList<View> Children { get; }

        public CardsView()
        {
            var children = new ObservableCollection<View>();
            children.CollectionChanged += (s, e) => Show();
            Children = children;
        }

        /// <summary>
        /// There is no pan gesture here, so SelectedIndex changes only when it is set or bound,
        /// while PanCardView also moves it as the user swipes between cards.
        /// </summary>
        void Show()
        {
            var stack = new StackLayout();
            var items = ItemsSource;
            // A cover flow shows the cards beside the current one as well.
            for (int i = 0; ItemTemplate != null && i < (items?.Count ?? 0); i++)
            {
                if (i != SelectedIndex && this is not CoverFlowView) continue;
                var card = (View)ItemTemplate.CreateContent();
                card.BindingContext = items[i];
                stack.Children.Add(card);
            }
            foreach (var child in Children) stack.Children.Add(child);
            Content = stack;
        }
    }

    public class CoverFlowView : CardsView
    {
        public static readonly BindableProperty PositionShiftValueProperty = BindableProperty.Create(nameof(PositionShiftValue), typeof(double), typeof(CoverFlowView), 0d);
        public double PositionShiftValue { get => (double)GetValue(PositionShiftValueProperty); set => SetValue(PositionShiftValueProperty, value); }

        /// <summary>
        /// The processor is ignored here, and PositionShiftValue is stored but never read; in
        /// PanCardView they set how the side cards are scaled, faded and shifted.
        /// </summary>
        public CoverFlowView(CoverFlowProcessor processor) { }
    }
}

namespace PanCardView.Processors
{
    public class CoverFlowProcessor
    {
        public double ScaleFactor { get; set; }
        public double OpacityFactor { get; set; }
    }
}

namespace PanCardView.Controls
{
    /// <summary>
    /// This stub draws nothing and never reads either style, unlike PanCardView, which draws one
    /// indicator per item and styles the selected one apart.
    /// </summary>
    public class IndicatorsControl : View
    {
        public static readonly BindableProperty SelectedIndicatorStyleProperty = BindableProperty.Create(nameof(SelectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl));
        public static readonly BindableProperty UnselectedIndicatorStyleProperty = BindableProperty.Create(nameof(UnselectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl));
        public Style SelectedIndicatorStyle { get => (Style)GetValue(SelectedIndicatorStyleProperty); set => SetValue(SelectedIndicatorStyleProperty, value); }
        public Style UnselectedIndicatorStyle { get => (Style)GetValue(UnselectedIndicatorStyleProperty); set => SetValue(UnselectedIndicatorStyleProperty, value); }
    }
}
