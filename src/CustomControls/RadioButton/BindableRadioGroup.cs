/*
 * Shows a vertical list of radio entries made from ItemsSource and keeps the one at SelectedIndex
 * marked. Setting ItemsSource rebuilds Items and Children together, one RadioButton per entry, in
 * order. A tap on an entry while the group is enabled writes the entry's position to
 * SelectedIndex. The change callback of SelectedIndex then re-marks every entry and raises the
 * group's two events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZalriTix.CustomControls.RadioButton
{
    /// <summary>
    /// One radio item: a mark and its text. Tapping it selects it in its group.
    /// </summary>
    public class RadioButton : StackLayout
    {
        private readonly Label mark = new Label { Text = "○", VerticalOptions = LayoutOptions.Center };
        private readonly Label label = new Label { VerticalOptions = LayoutOptions.Center };

        public RadioButton()
        {
            Orientation = StackOrientation.Horizontal;
            Children.Add(mark);
            Children.Add(label);
        }

        public string Text { get => label.Text; set => label.Text = value; }
        public double FontSize { get => label.FontSize; set => mark.FontSize = label.FontSize = value; }

        private bool isChecked;
        /// <summary>
        /// Only redraws the mark; it neither changes the group's SelectedIndex nor unchecks the
        /// other items.
        /// </summary>
        public bool Checked { get => isChecked; set { isChecked = value; mark.Text = value ? "◉" : "○"; } }
    }

    /// <summary>
    /// A form field choosing one of its ItemsSource entries. SelectedIndex is -1 when none is
    /// chosen; a change, from code or a tap, raises CheckedChanged and TextUpdated.
    /// </summary>
    public class BindableRadioGroup : StackLayout
    {
        public event EventHandler TextUpdated;
        public event EventHandler CheckedChanged;

        public List<RadioButton> Items { get; } = new List<RadioButton>();

        public string FieldID { get; set; } = "";
        public string FieldName { get; set; } = "";
        public string FieldDispName { get; set; } = "";
        public string TableNo { get; set; } = "";
        public bool IsRequired { get; set; }
        public bool IsValid { get; set; } = true;

        private double fontSize = 14;
        public double FontSize { get => fontSize; set { fontSize = value; Items.ForEach(i => i.FontSize = value); } }

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(BindableRadioGroup),
            propertyChanged: (b, o, n) => ((BindableRadioGroup)b).BuildItems());
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        /// <summary>
        /// Two-way by default, and the callback runs only when the value differs, so tapping the
        /// entry already chosen raises no event.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(BindableRadioGroup), -1,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((BindableRadioGroup)b).OnSelected());
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        private void BuildItems()
        {
            Items.Clear();
            Children.Clear();
            foreach (var entry in ItemsSource ?? new object[0])
            {
                // Items.Count is this entry's position while the loop runs, so an index chosen
                // before the rebuild stays marked; a rebuild raises neither event.
                var item = new RadioButton { Text = entry?.ToString(), FontSize = FontSize, Checked = Items.Count == SelectedIndex };
                var tap = new TapGestureRecognizer();
                // The position is looked up at tap time in Items, which lists the entries in the
                // same order as Children.
                tap.Tapped += (s, e) => { if (IsEnabled) SelectedIndex = Items.IndexOf(item); };
                item.GestureRecognizers.Add(tap);
                Items.Add(item);
                Children.Add(item);
            }
        }

        private void OnSelected()
        {
            // An index of -1 or past the end leaves every mark empty, and the events are still
            // raised.
            for (int i = 0; i < Items.Count; i++)
                Items[i].Checked = i == SelectedIndex;
            CheckedChanged?.Invoke(this, EventArgs.Empty);
            TextUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
