/*
 * Builds the dashboard page's visual tree in code: a fixed-height header with three count cards
 * and a progress ring with a percentage label, above a list of pending tasks or an empty-state
 * message. Labels, ring and list bind by property name to the page's binding context.
 * IsEmptyLabelVisible shows the empty message and, inverted through the converter, hides the list,
 * so only one of them is visible. Colors and fonts come from application-level resources.
 */
using System;
using ZalriTix.Converters;
using ZalriTix.Models;
using ZalriTix.ViewModels;
using DLToolkit.Forms.Controls;
using ProgressRingControl.Forms.Plugin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF.Material.Forms.UI;

namespace ZalriTix.Views
{
    public partial class DashboardNew : ContentPage
    {
        /// <summary>
        /// Header grid split 6:4; count cards fill rows 0 to 2 of the left column, and the progress
        /// stack spans all three rows of the right column.
        /// </summary>
        private Grid gPendingCount;
        private StackLayout stPR;
        private ProgressRing pr;
        private FlowListView flowListView;

        /// <summary>
        /// Builds the pending-task card for each item of the flow list.
        /// </summary>
        private class PendingTaskTemplateLoader
        {
            public object[] parentValues;
            public DashboardNew root;
            /// <summary>
            /// Each pending-task card is produced by the page's LoadSectionTemplate.
            /// </summary>
            public object LoadDataTemplate() => root.LoadSectionTemplate();
        }

        private void InitializeComponent()
        {
            var booleanConverter = new InverseBoolConverter();
            Resources = new ResourceDictionary
            {
                { "CheckNullValue", new CheckNullValue() },
                { "CheckStringIsEmpty", new CheckStringIsEmpty() },
                { "BooleanConverter", booleanConverter }
            };
            Title = "Dashboard";

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var rootGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(145) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header with the task counters and the progress ring
            var headerStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = Color.Yellow
            };
            Grid.SetRow(headerStack, 0);

            gPendingCount = new Grid
            {
                BackgroundColor = AppResource<Color>("Primary"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            gPendingCount.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            gPendingCount.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            gPendingCount.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gPendingCount.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gPendingCount.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            gPendingCount.Children.Add(CreateCountCard("Total Tasks", "TotalTasksCount", 0, false));
            gPendingCount.Children.Add(CreateCountCard("Completed Today", "CompletedTaskCount", 1, true));
            gPendingCount.Children.Add(CreateCountCard("Pending Tasks", "Count", 2, true));

            var progressStack = new StackLayout();
            Grid.SetRow(progressStack, 0);
            Grid.SetRowSpan(progressStack, 3);
            Grid.SetColumn(progressStack, 1);

            var progressLayout = new RelativeLayout
            {
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            stPR = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            RelativeLayout.SetYConstraint(stPR, Constraint.Constant(0));
            RelativeLayout.SetWidthConstraint(stPR, Constraint.RelativeToParent(parent => parent.Width));
            RelativeLayout.SetHeightConstraint(stPR, Constraint.RelativeToParent(parent => parent.Height * 0.8));

            pr = new ProgressRing
            {
                Progress = 0,
                HeightRequest = 140,
                WidthRequest = 140,
                VerticalOptions = LayoutOptions.Start
            };
            pr.SetBinding(ProgressRing.AnimatedProgressProperty, new Binding("ProgressValue", stringFormat: "{0:0.000}"));
            pr.SetValue(ProgressRing.RingBaseColorProperty, Color.White);
            pr.SetValue(ProgressRing.RingProgressColorProperty, new Color(0.2, 0.8, 0.2, 1));
            pr.SetValue(ProgressRing.AnimationLengthProperty, 3000u);
            stPR.Children.Add(pr);
            ((System.Collections.Generic.ICollection<View>)progressLayout.Children).Add(stPR);

            var percentStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            RelativeLayout.SetYConstraint(percentStack, Constraint.RelativeToView(stPR, (parent, view) => view.Y + 5));
            RelativeLayout.SetXConstraint(percentStack, Constraint.Constant(0));
            RelativeLayout.SetWidthConstraint(percentStack, Constraint.RelativeToParent(parent => parent.Width));
            RelativeLayout.SetHeightConstraint(percentStack, Constraint.Constant(130));

            var percentLabel = new MaterialLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            percentLabel.SetBinding(Label.TextProperty, new Binding("CompletedPercent", stringFormat: "{0} %"));
            percentLabel.SetValue(Label.TextColorProperty, AppResource<Color>("WhiteText"));
            percentLabel.SetValue(Label.FontSizeProperty, 25d);
            percentLabel.SetValue(Label.FontFamilyProperty, AppResource<OnPlatform<string>>("FontFamily.MuliRegular"));
            percentStack.Children.Add(percentLabel);
            ((System.Collections.Generic.ICollection<View>)progressLayout.Children).Add(percentStack);

            progressStack.Children.Add(progressLayout);
            gPendingCount.Children.Add(progressStack);

            headerStack.Children.Add(gPendingCount);
            rootGrid.Children.Add(headerStack);

            // Pending tasks list
            var bodyStack = new StackLayout
            {
                BackgroundColor = AppResource<Color>("LightBackgroundColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            Grid.SetRow(bodyStack, 1);

            var bodyLayout = new AbsoluteLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = AppResource<Color>("LightBackgroundColor")
            };

            var headerBand = new BoxView
            {
                HeightRequest = 50,
                BackgroundColor = AppResource<Color>("Primary")
            };
            AbsoluteLayout.SetLayoutBounds(headerBand, new Rectangle(0, 0, 1, 50));
            AbsoluteLayout.SetLayoutFlags(headerBand, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            bodyLayout.Children.Add(headerBand);

            var listStack = new StackLayout
            {
                Margin = new Thickness(15, 15, 15, 5),
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(listStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listStack, AbsoluteLayoutFlags.All);

            var emptyStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            emptyStack.SetBinding(VisualElement.IsVisibleProperty, "IsEmptyLabelVisible");

            var emptyLabel = new MaterialLabel
            {
                Text = "There are no pending requests for you",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            emptyLabel.SetValue(Label.FontSizeProperty, 20d);
            emptyLabel.SetValue(Label.FontFamilyProperty, AppResource<OnPlatform<string>>("FontFamily.MuliRegular"));
            emptyStack.Children.Add(emptyLabel);
            listStack.Children.Add(emptyStack);

            flowListView = new FlowListView
            {
                FlowColumnCount = 1,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            flowListView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmptyLabelVisible", converter: booleanConverter));
            flowListView.FlowItemTapped += FlowListView_FlowItemTapped;
            flowListView.SetBinding(FlowListView.FlowItemsSourceProperty, "PendingTasksList");

            var pendingTaskTemplate = new DataTemplate();
            var templateLoader = new PendingTaskTemplateLoader
            {
                parentValues = new object[] { pendingTaskTemplate, flowListView, listStack, bodyLayout, bodyStack, rootGrid, scrollView, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)pendingTaskTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
            flowListView.FlowColumnTemplate = pendingTaskTemplate;

            listStack.Children.Add(flowListView);
            bodyLayout.Children.Add(listStack);
            bodyStack.Children.Add(bodyLayout);
            rootGrid.Children.Add(bodyStack);

            scrollView.Content = rootGrid;
            Content = scrollView;
        }

        /// <summary>
        /// The count label binds to countPath against the inherited binding context; useMuliFont is
        /// false only for the Total Tasks card, which keeps the default font.
        /// </summary>
        private static StackLayout CreateCountCard(string title, string countPath, int row, bool useMuliFont)
        {
            var titleLabel = new MaterialLabel
            {
                Text = title,
                HorizontalTextAlignment = TextAlignment.Start
            };
            titleLabel.SetValue(Label.TextColorProperty, AppResource<Color>("WhiteText"));

            var countLabel = new MaterialLabel
            {
                HorizontalTextAlignment = TextAlignment.End
            };
            countLabel.SetBinding(Label.TextProperty, countPath);
            countLabel.SetValue(Label.TextColorProperty, AppResource<Color>("WhiteText"));

            if (useMuliFont)
            {
                titleLabel.SetValue(Label.FontFamilyProperty, AppResource<OnPlatform<string>>("FontFamily.MuliRegular"));
                countLabel.SetValue(Label.FontFamilyProperty, AppResource<OnPlatform<string>>("FontFamily.MuliRegular"));
            }

            var titleStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            titleStack.Children.Add(titleLabel);

            var countStack = new StackLayout();
            countStack.Children.Add(countLabel);

            var cardContent = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            cardContent.Children.Add(titleStack);
            cardContent.Children.Add(countStack);

            var frame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8),
                BackgroundColor = AppResource<Color>("PrimaryDark"),
                HasShadow = false,
                CornerRadius = 8f,
                Content = cardContent
            };

            var card = new StackLayout
            {
                Margin = new Thickness(8, 5, 5, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Column 0 is the wider 6-star column; column 1 holds the progress ring.
            Grid.SetColumn(card, 0);
            Grid.SetRow(card, row);
            card.Children.Add(frame);
            return card;
        }

        private static T AppResource<T>(string key)
        {
            // A value of another type under the key makes this cast throw InvalidCastException.
            return (T)Application.Current.Resources[key];
        }
    }
}
