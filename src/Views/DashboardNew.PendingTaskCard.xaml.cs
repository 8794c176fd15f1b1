/*
 * Builds in code one tappable-looking card for a pending task, using the Xamarin.Forms and
 * XF.Material controls. Its labels take their text from binding paths, so the card shows data only
 * once a BindingContext with those property names reaches it. LoadSectionTemplate assembles the
 * tree as a card holding a vertical stack with two rows: a header row with the record badge and
 * timestamp, and a body row with a text column and a trailing icon. GetTextAndVisibilityBinding
 * supplies the "field : value" text for one body label. Colours, fonts and converters come from
 * application resources by key, so each key must exist with the cast type.
 */
using System;
using Xamarin.Forms;

namespace ZalriTix.Views
{
    public partial class DashboardNew : ContentPage
    {
        /// <summary>
        /// Each call returns a new view tree with no data of its own, so it can serve once per item
        /// wherever a template is needed.
        /// </summary>
        private View LoadSectionTemplate()
        {
            var cardData = new XF.Material.Forms.UI.MaterialCard();
            cardData.BorderColor = (Color)Application.Current.Resources["LightBackgroundColor"];
            cardData.Margin = new Thickness(10, 5);
            cardData.Padding = new Thickness(8);
            cardData.CornerRadius = 3;
            cardData.HasShadow = true;
            cardData.HorizontalOptions = LayoutOptions.FillAndExpand;
            StackLayout mainCode = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            StackLayout sumLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            // The record ID sits inside a frame so it shows as a small filled badge, apart from
            // the timestamp beside it.
            Frame fr_recordId = new Frame { CornerRadius = 5, Padding = 5, HasShadow = false, BackgroundColor = (Color)Application.Current.Resources["PrimaryDark"] };
            XF.Material.Forms.UI.MaterialLabel materialLabelRecordId = new XF.Material.Forms.UI.MaterialLabel { HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = (Color)Application.Current.Resources["WhiteText"], FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, FontFamily = (OnPlatform<string>)Application.Current.Resources["FontFamily.MuliRegular"] };
            materialLabelRecordId.SetBinding(Label.TextProperty, new Binding { Path = "Record_ID" });
            fr_recordId.Content = materialLabelRecordId;
            sumLayout.Children.Add(fr_recordId);
            // FillAndExpand with End alignment pushes the timestamp text to the right edge of the
            // header row.
            XF.Material.Forms.UI.MaterialLabel materialLabelLoadTime = new XF.Material.Forms.UI.MaterialLabel { HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.FromRgb(106, 106, 106), FontSize = 12, HorizontalTextAlignment = TextAlignment.End, FontFamily = (OnPlatform<string>)Application.Current.Resources["FontFamily.MuliRegular"] };
            materialLabelLoadTime.SetBinding(Label.TextProperty, new Binding { Path = "Time_Stamp" });
            sumLayout.Children.Add(materialLabelLoadTime);
            mainCode.Children.Add(sumLayout);
            StackLayout mainLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            StackLayout mainCodeX = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            XF.Material.Forms.UI.MaterialLabel bindingLabel = new XF.Material.Forms.UI.MaterialLabel { HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = (Color)Application.Current.Resources["PrimaryDark"], FontSize = 17, FontFamily = (OnPlatform<string>)Application.Current.Resources["FontFamily.MuliRegular"] };
            bindingLabel.SetBinding(Label.TextProperty, new Binding { Path = "Dept_Name" });
            mainCodeX.Children.Add(bindingLabel);
            StackLayout stackRecID = new StackLayout { Orientation = StackOrientation.Horizontal };
            // Its text is not bound directly; it comes from the spans built by
            // GetTextAndVisibilityBinding.
            XF.Material.Forms.UI.MaterialLabel materialLabelRecName = new XF.Material.Forms.UI.MaterialLabel { HorizontalOptions = LayoutOptions.Start, TextColor = Color.FromRgb(55, 55, 55), FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), FormattedText = GetTextAndVisibilityBinding(), FontFamily = (OnPlatform<string>)Application.Current.Resources["FontFamily.MuliRegular"] };
            // Visibility depends on Dashboard_Field passed through the CheckStringIsEmpty
            // converter, separate from the Span text that shows that same field.
            materialLabelRecName.SetBinding(IsVisibleProperty, new Binding { Path = "Dashboard_Field", Converter = (IValueConverter)Application.Current.Resources["CheckStringIsEmpty"] });
            stackRecID.Children.Add(materialLabelRecName);
            mainCodeX.Children.Add(stackRecID);
            XF.Material.Forms.UI.MaterialLabel materialLabelGrName = new XF.Material.Forms.UI.MaterialLabel { HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.FromRgb(183, 0, 0), FontSize = 13, FontFamily = (OnPlatform<string>)Application.Current.Resources["FontFamily.MuliRegular"] };
            materialLabelGrName.SetBinding(Label.TextProperty, new Binding { Path = "Group_Name" });
            mainCodeX.Children.Add(materialLabelGrName);
            mainLayout.Children.Add(mainCodeX);
            // CenterAndExpand with End keeps the icon at the right edge and vertically centred
            // against the text column.
            StackLayout mIconTap = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.End };
            // The glyph has meaning only when drawn with the FontAwesomeSolid font resource.
            XF.Material.Forms.UI.MaterialLabel btn = new XF.Material.Forms.UI.MaterialLabel { Text = "\uF105", FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeSolid"], FontSize = 25 };
            mIconTap.Children.Add(btn);
            mainLayout.Children.Add(mIconTap);
            mainCode.Children.Add(mainLayout);
            cardData.Content = mainCode;
            return cardData;
        }

        /// <summary>
        /// Builds three spans in order: the bound field, a fixed " : " separator, then the bound
        /// value.
        /// </summary>
        private FormattedString GetTextAndVisibilityBinding()
        {
            FormattedString formattedString = new FormattedString();
            Span fieldSpan = new Span();
            // The field name passes through the CheckNullValue converter, while the value span
            // below has no converter.
            fieldSpan.SetBinding(Span.TextProperty, new Binding { Path = "Dashboard_Field", Converter = (IValueConverter)Application.Current.Resources["CheckNullValue"] });
            formattedString.Spans.Add(fieldSpan);
            formattedString.Spans.Add(new Span { Text = " : " });
            Span valueSpan = new Span();
            // Spans resolve their bindings against the same item as the label that owns this
            // FormattedString.
            valueSpan.SetBinding(Span.TextProperty, new Binding { Path = "Dashboard_Value" });
            formattedString.Spans.Add(valueSpan);
            return formattedString;
        }
    }
}
