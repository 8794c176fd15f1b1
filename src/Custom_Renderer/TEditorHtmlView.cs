/*
 * Shows HTML in a WebView under a button that opens the TEditor rich-text editor, and keeps the
 * current HTML in a hidden Label. The string constructor builds these three children. The button's
 * command passes the label's text to ShowTEditor, which on a non-empty result updates both the
 * WebView and the label. Bindable properties hold form metadata such as field ID, required and
 * validity flags, and TextUpdated is raised whenever the layout loses focus.
 */
using ZalriTix.CustomControls;
using System;
using TEditor;
using TEditor.Abstractions;
using Xamarin.Forms;

namespace ZalriTix.Custom_Renderer
{
    public class TEditorHtmlView : StackLayout
    {
        WebView _displayWebView;
        Label _hiddenHTML;

        /// <summary>
        /// Only wires the focus handler and creates no children. The button, the WebView and the
        /// label exist only when the string constructor, which chains here, is used.
        /// </summary>
        public TEditorHtmlView()
        {
            this.Unfocused += ExtendedUnfocused;
        }

        /// <summary>
        /// Fires on every focus loss, whether or not the HTML changed, and carries no content;
        /// subscribers must read the state themselves.
        /// </summary>
        void ExtendedUnfocused(object sender, FocusEventArgs e)
        {
            TextUpdated?.Invoke(this, EventArgs.Empty);
        }

        #region Properties            
        /// <summary>
        /// Each bindable property defaults to two-way binding, so values set on the control flow
        /// back to the bound source. Defaults are empty strings, true for IsValid and false for
        /// IsRequired.
        /// </summary>
        private static readonly BindableProperty fieldIDProperty =
           BindableProperty.Create("FieldID", typeof(string), typeof(TEditorHtmlView), "", BindingMode.TwoWay);
        public string FieldID
        {
            get { return (string)GetValue(fieldIDProperty); }
            set { SetValue(fieldIDProperty, value); }
        }
        private static readonly BindableProperty fieldNameProperty =
           BindableProperty.Create("FieldName", typeof(string), typeof(TEditorHtmlView), "", BindingMode.TwoWay);
        public string FieldName
        {
            get { return (string)GetValue(fieldNameProperty); }
            set { SetValue(fieldNameProperty, value); }
        }
        private static readonly BindableProperty isValidProperty =
           BindableProperty.Create("IsValid", typeof(bool), typeof(TEditorHtmlView), true, BindingMode.TwoWay);
        public bool IsValid
        {
            get { return (bool)GetValue(isValidProperty); }
            set { SetValue(isValidProperty, value); }
        }
        private static readonly BindableProperty isRequiredProperty =
           BindableProperty.Create("IsRequired", typeof(bool), typeof(TEditorHtmlView), false, BindingMode.TwoWay);
        public bool IsRequired
        {
            get { return (bool)GetValue(isRequiredProperty); }
            set { SetValue(isRequiredProperty, value); }
        }
        private static readonly BindableProperty fieldDispNameProperty =
           BindableProperty.Create("FieldDispName", typeof(string), typeof(TEditorHtmlView), "", BindingMode.TwoWay);
        public string FieldDispName
        {
            get { return (string)GetValue(fieldDispNameProperty); }
            set { SetValue(fieldDispNameProperty, value); }
        }
        private static readonly BindableProperty tableNoProperty =
          BindableProperty.Create("TableNo", typeof(string), typeof(TEditorHtmlView), "", BindingMode.TwoWay);
        public string TableNo
        {
            get { return (string)GetValue(tableNoProperty); }
            set { SetValue(tableNoProperty, value); }
        }        
        public string Html { get; set; }
        #endregion

        public TEditorHtmlView(string strHTMLText) : this()
        {
            this.Orientation = StackOrientation.Vertical;

            // IsEnabled and IsRequired are copied once, during construction, so the button
            // receives the layout's values at that moment (IsRequired is still its default false).
            // Later changes to the layout do not reach the button.
            this.Children.Add(new ExtendedMaterialButton()
            {
                Text = "Open HTML Editor",
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Elevation = 3,
                IsEnabled = this.IsEnabled,
                IsRequired = this.IsRequired,
                Command = new Command(async (obj) =>
                {
                    // Reads the label when the button is tapped, not when it is built, so the
                    // editor opens with the most recently saved HTML. _hiddenHTML is assigned
                    // below, before any tap can happen.
                    await ShowTEditor(_hiddenHTML.Text);
                })
            });

            this._hiddenHTML = new Label()
            {
                IsVisible = false,
                Text = strHTMLText
            };

            this._displayWebView = new WebView()
            {
                HeightRequest = 100
            };
            // A null or empty argument leaves the WebView without a Source, so it stays blank,
            // while the label still stores the argument.
            if (!string.IsNullOrEmpty(strHTMLText))
            {
                _displayWebView.Source = new HtmlWebViewSource()
                {
                    Html = strHTMLText
                };
            }

            this.Children.Add(_displayWebView);

            // The invisible label serves only as storage for the current HTML. Adding it last
            // keeps the visible order as button, then preview.
            this.Children.Add(_hiddenHTML);
        }

        /// <summary>
        /// Any exception from the editor call is caught and ignored, including dereferencing a null
        /// response. The preview and the stored HTML then stay as they were.
        /// </summary>
        async System.Threading.Tasks.Task ShowTEditor(string strHTMLText)
        {
            try
            {
                TEditorResponse response = await CrossTEditor.Current.ShowTEditor(strHTMLText, null);

                // An empty or null HTML result is ignored, so an editor that returns no text
                // leaves the previous HTML in both places.
                if (!string.IsNullOrEmpty(response.HTML))
                {
                    _displayWebView.Source = new HtmlWebViewSource()
                    {
                        Html = response.HTML
                    };
                    _hiddenHTML.Text = response.HTML.ToString();
                }
            }
            catch (Exception)
            {

            }
        }

        public event EventHandler TextUpdated;

    }
}
