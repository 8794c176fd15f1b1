/*
 * Builds a horizontal row of buttons from a list of texts and keeps one of them marked as
 * selected. Assigning Items rebuilds the buttons, each inside its own Frame, and then repaints.
 * Changing a colour, Rounded or SelectedIndex only repaints the existing frames. A tap stores the
 * button's index in SelectedIndex, which repaints, and then raises Clicked with that index.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZalriTix.CustomControls
{
    /// <summary>
    /// A row of buttons, one per entry of Items. Tapping one selects it and raises Clicked with
    /// its index; the selected button takes the Selected* colours. BackgroundColor is that of the
    /// buttons, ViewBackgroundColor that of the row.
    /// </summary>
    public class ButtonGroup : StackLayout
    {
        public event Action<int> Clicked;

        public string FieldID { get; set; } = "";
        public string FieldName { get; set; } = "";
        public bool IsNumber { get; set; }

        private List<string> items = new List<string>();
        /// <summary>
        /// Only assigning the list rebuilds the buttons; adding to or removing from the returned
        /// list in place changes nothing on screen. A null list becomes empty, and SelectedIndex is
        /// kept, so an index past the new count marks no button.
        /// </summary>
        public List<string> Items { get => items; set { items = value ?? new List<string>(); Build(); } }

        private int selectedIndex = -1;
        /// <summary>
        /// Any value is accepted: -1 or an index outside the buttons leaves all of them unselected.
        /// Setting it from code repaints but does not raise Clicked.
        /// </summary>
        public int SelectedIndex { get => selectedIndex; set { selectedIndex = value; Paint(); } }

        private bool rounded;
        private Color background = Color.Gray, text = Color.Black, border, outline, selectedText, selectedBackground, selectedBorder, selectedFrame;
        public bool Rounded { get => rounded; set { rounded = value; Paint(); } }
        public Color ViewBackgroundColor { get => base.BackgroundColor; set => base.BackgroundColor = value; }
        /// <summary>
        /// Hides the layout's BackgroundColor, so setting it through a ButtonGroup reference
        /// colours the buttons. Code that holds the control as a StackLayout or VisualElement sets
        /// the row's colour instead.
        /// </summary>
        public new Color BackgroundColor { get => background; set { background = value; Paint(); } }
        public Color TextColor { get => text; set { text = value; Paint(); } }
        public Color BorderColor { get => border; set { border = value; Paint(); } }
        public Color OutlineColor { get => outline; set { outline = value; Paint(); } }
        public Color SelectedTextColor { get => selectedText; set { selectedText = value; Paint(); } }
        public Color SelectedBackgroundColor { get => selectedBackground; set { selectedBackground = value; Paint(); } }
        public Color SelectedBorderColor { get => selectedBorder; set { selectedBorder = value; Paint(); } }
        public Color SelectedFrameBackgroundColor { get => selectedFrame; set { selectedFrame = value; Paint(); } }

        public ButtonGroup()
        {
            Orientation = StackOrientation.Horizontal;
        }

        private void Build()
        {
            Children.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                // A copy is made on each pass, so each Clicked handler keeps its own button's
                // index instead of the loop's final value.
                int index = i;
                var button = new Button { Text = items[i], HorizontalOptions = LayoutOptions.FillAndExpand };
                button.Clicked += (s, e) =>
                {
                    SelectedIndex = index;
                    Clicked?.Invoke(index);
                };
                Children.Add(new Frame { Content = button, Padding = 2, HasShadow = false, HorizontalOptions = LayoutOptions.FillAndExpand });
            }
            Paint();
        }

        private void Paint()
        {
            for (int i = 0; i < Children.Count; i++)
            {
                var frame = (Frame)Children[i];
                var button = (Button)frame.Content;
                bool selected = i == selectedIndex;
                frame.BorderColor = outline;
                frame.BackgroundColor = selected ? selectedFrame : Color.Transparent;
                frame.CornerRadius = button.CornerRadius = rounded ? 20 : 0;
                button.BackgroundColor = selected ? selectedBackground : background;
                button.TextColor = selected ? selectedText : text;
                button.BorderColor = selected ? selectedBorder : border;
                button.BorderWidth = 1;
            }
        }
    }
}
