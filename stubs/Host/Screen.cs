// Stands in for the phone's screen: the visible page as plain text, one element a line, and the
// lookup of an element by the name or text the user types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public sealed partial class Phone
    {
        sealed class Node
        {
            public int Indent;
            public string Line, Name, Text, Hint;
            public Element El;
            public Action Tap;
        }

        static readonly string[] States = { "IsToggled", "IsChecked", "IsSelected", "IsActivated" };
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new();
        static readonly System.Reflection.FieldInfo namesField = typeof(NameScope).GetField("_names", Any);
        List<Node> nodes;
        Dictionary<object, string> names;

        string Render() => string.Concat(Build().Select(n => new string(' ', n.Indent) + n.Line + "\n"));

        List<Node> Build()
        {
            nodes = new List<Node>();
            names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            var chain = Visible(false);
            var leaf = chain.LastOrDefault();
            Add(0, $"== {(string.IsNullOrEmpty(leaf?.Title) ? $"({leaf?.GetType().Name})" : leaf.Title)} ==");
            foreach (var p in chain)
            {
                Scope(p);
                foreach (var t in p.ToolbarItems)
                    nodes.Add(Describe(t, 0, "toolbar", t.Text ?? Source(t.IconImageSource)));
                if (p is MultiPage<Page> tabs)
                    foreach (var c in tabs.Children)
                        Add(0, $"tab {Q(c.Title)}{(c == tabs.CurrentPage ? " selected" : "")}", c.Title, () => tabs.CurrentPage = c);
            }
            if (leaf != null) Walk(leaf, 0);
            foreach (var f in chain.OfType<FlyoutPage>())
                if (f.Flyout != null) { Add(0, "-- menu --"); Walk(Visible(false, f.Flyout).Last(), 0); }
            lock (dialogs)
            {
                if (dialogs.Count > 0) Add(0, "-- dialog --");
                foreach (var d in dialogs)
                    Add(0, d switch
                    {
                        AlertArguments a => $"alert {Q(a.Title)} {Q(a.Message)}{Buttons(a.Accept, a.Cancel)}",
                        ActionSheetArguments s => $"actionsheet {Q(s.Title)}{Buttons((s.Buttons ?? new string[0]).Append(s.Destruction).Append(s.Cancel).ToArray())}",
                        PromptArguments p => $"prompt {Q(p.Title)} {Q(p.Message)}" + (string.IsNullOrEmpty(p.Placeholder) ? "" : $" placeholder={Q(p.Placeholder)}")
                            + (string.IsNullOrEmpty(p.InitialValue) ? "" : $" value={Q(p.InitialValue)}") + Buttons(p.Accept, p.Cancel),
                        _ => d.ToString(),
                    });
            }
            return nodes;
        }

        void Add(int indent, string line, string text = null, Action tap = null) =>
            nodes.Add(new Node { Indent = indent, Line = line, Text = text, Tap = tap });

        void Walk(Element e, int indent)
        {
            if (e == null || e is VisualElement { IsVisible: false }) return;
            Scope(e);
            if (e is not Page && Describe(e, indent) is Node n) nodes.Add(n);
            switch (e)
            {
                case ListView lv:
                    Walk(lv.HeaderElement, indent + 2);
                    var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                    // Every item of the list is walked, not only those that would fit on a
                    // device's screen.
                    if (!lv.IsGroupingEnabled) for (int i = 0; i < items.Count; i++) Item(items[i], indent);
                    else for (int g = 0; g < items.Count; g++)
                        {
                            var group = items.GetGroup(g);
                            Walk(group.HeaderContent, indent + 2);
                            for (int i = 0; i < group.Count; i++) Item(group[i], indent);
                        }
                    Walk(lv.FooterElement, indent + 2);
                    return;
                case ItemsView iv:
                    // A view made for a CollectionView item is kept for that item for as long as
                    // the CollectionView lives and is reused on each render, so its state carries
                    // from one screen to the next. Every item gets a view, where a device makes
                    // views only for items in sight.
                    var made = itemViews.GetOrCreateValue(iv);
                    var source = iv.ItemsSource?.Cast<object>().Where(x => x != null) ?? Enumerable.Empty<object>();
                    if (iv is CarouselView cv) source = source.Skip(cv.Position).Take(1);
                    foreach (var item in source)
                    {
                        if (!made.TryGetValue(item, out var view))
                        {
                            var template = iv.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, iv) : iv.ItemTemplate;
                            made[item] = view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
                            view.BindingContext = item;
                            view.Parent = iv;
                        }
                        Item(view, indent);
                    }
                    return;
                case ViewCell vc: Walk(vc.View, indent); return;
                // A map shows its pins.
                case Xamarin.Forms.Maps.Map map:
                    foreach (var p in map.Pins) Add(indent + 2, $"pin {Q(p.Label)} {Q(p.Address)} {p.Position.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)},{p.Position.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
                    break;
            }
            foreach (var c in ((IElementController)e).LogicalChildren) Walk(c, indent);
        }

        // A list item: its lines under the list, the first marked "- ".
        void Item(Element item, int indent)
        {
            int mark = nodes.Count;
            Walk(item, indent + 4);
            if (nodes.Count == mark) nodes.Add(new Node { Indent = indent + 4, Line = "(item)", El = item });
            nodes[mark].Indent = indent + 2;
            nodes[mark].Line = "- " + nodes[mark].Line;
        }

        Node Describe(Element e, int indent, string kind = null, string text = null)
        {
            kind ??= e switch
            {
                Label => "label", Button => "button", ImageButton => "imagebutton", Entry => "entry", Editor => "editor",
                SearchBar => "searchbar", Picker => "picker", DatePicker => "date", TimePicker => "time", Switch => "switch",
                CheckBox => "checkbox", ListView or ItemsView => "list", TextCell => "cell", SwitchCell => "switchcell",
                EntryCell => "entrycell", ActivityIndicator { IsRunning: true } => "busy", WebView => "web",
                Image { Source: UriImageSource } => "image", SignaturePad.Forms.SignaturePadView => "signaturepad", _ => null,
            };
            text ??= e switch
            {
                Label l => l.FormattedText?.ToString() ?? l.Text,
                ImageButton b => Source(b.Source),
                Image i => Source(i.Source),
                Picker p => p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "",
                DatePicker d => d.Date.ToString("yyyy-MM-dd"),
                TimePicker t => t.Time.ToString(@"hh\:mm"),
                TextCell c => c.Text,
                SwitchCell s => s.Text,
                EntryCell c => c.Text,
                WebView { Source: HtmlWebViewSource h } => Html(h.Html),
                _ => HasProp(e, "Text") ? Prop(e, "Text") as string ?? "" : null,
            };
            bool tap = e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            var state = States.Select(s => Prop(e, s)).OfType<bool>().Cast<bool?>().FirstOrDefault();
            if (kind == null && (text != null && e is not Image || tap || state != null)) kind = e.GetType().Name.ToLowerInvariant();
            // A form field built at run time is named by its FieldName (the field under its label).
            string name = names.GetValueOrDefault(e) ?? e.StyleId ?? (Prop(e, "FieldName") is string { Length: > 0 } f ? f : e.ClassId), hint = Prop(e, "Placeholder") as string;
            // An empty label-like view shows nothing; a field (input or with a placeholder) still shows.
            bool field = e is InputView or Picker or DatePicker or TimePicker or EntryCell or Button or ImageButton || HasProp(e, "Placeholder");
            if (kind == null || string.IsNullOrEmpty(text) && HasProp(e, "Text") && !tap && state == null && !field) return null;

            var line = new StringBuilder(kind);
            if (name != null) line.Append(' ').Append(name);
            if (text != null) line.Append(' ').Append(Q(text));
            if (!string.IsNullOrEmpty(hint)) line.Append(" placeholder=").Append(Q(hint));
            switch (e)
            {
                case EntryCell c when !string.IsNullOrEmpty(c.Label): line.Append(" label=").Append(Q(c.Label)); break;
                case TextCell c when !string.IsNullOrEmpty(c.Detail): line.Append(" detail=").Append(Q(c.Detail)); break;
                case Picker p:
                    if (!string.IsNullOrEmpty(p.Title)) line.Append(" title=").Append(Q(p.Title));
                    line.Append(" items=").Append(Q(string.Join("|", p.Items)));
                    break;
                case Entry { IsPassword: true }: line.Append(" password"); break;
                case View when Prop(e, "InputType")?.ToString() == "Password": line.Append(" password"); break;
                case SignaturePad.Forms.SignaturePadView pad: line.Append(" strokes=").Append(pad.Strokes.Count()); break;
                case ListView lv:
                    if (lv.IsPullToRefreshEnabled) line.Append(" refresh");
                    if (lv.IsRefreshing) line.Append(" refreshing");
                    break;
            }
            var error = Prop(e, "ErrorText") as string;
            if (!string.IsNullOrEmpty(error) && Prop(e, "HasError") as bool? != false) line.Append(" error=").Append(Q(error));
            if (state != null) line.Append(state.Value ? " on" : " off");
            if (e is SwitchCell sc) line.Append(sc.On ? " on" : " off");
            if ((e as VisualElement)?.IsEnabled == false || (e as MenuItem)?.IsEnabled == false || (e as Cell)?.IsEnabled == false) line.Append(" disabled");
            if (tap) line.Append(" tap");
            return new Node { Indent = indent, Line = line.ToString(), El = e, Name = name, Text = text, Hint = hint };
        }

        // x:Names of a page or template, kept for the elements met below it.
        void Scope(Element e)
        {
            if (NameScope.GetNameScope(e) is NameScope scope && namesField.GetValue(scope) is Dictionary<string, object> map)
                foreach (var kv in map) names.TryAdd(kv.Value, kv.Key);
        }

        // The element a user names: x:Name / StyleId / FieldName / ClassId first, else text or placeholder, else kind; "#n" picks the n-th.
        string Find(string spec, out Node node, Func<Node, bool> ok = null)
        {
            ok ??= _ => true;
            List<Node> Match(string s)
            {
                bool Is(string x) => x != null && string.Equals(x.Trim(), s, StringComparison.OrdinalIgnoreCase);
                var all = Build().Where(n => (n.El != null || n.Tap != null) && ok(n)).ToList();
                var found = all.Where(n => Is(n.Name)).ToList();
                if (found.Count == 0) found = all.Where(n => Is(n.Text) || Is(n.Hint)).ToList();
                // An element with neither name nor text (a switch after its label) by its kind.
                return found.Count > 0 ? found : all.Where(n => Is(n.Line.TrimStart('-', ' ').Split(' ')[0])).ToList();
            }
            var hits = Match(spec.Trim());
            int nth = 1;
            var m = Regex.Match(spec, @"^(.+?)\s*#(\d+)$");
            if (hits.Count == 0 && m.Success) { hits = Match(m.Groups[1].Value.Trim()); nth = int.Parse(m.Groups[2].Value); }
            node = nth >= 1 && hits.Count >= nth ? hits[nth - 1] : null;
            return node == null ? $"error: no element \"{spec}\"" : null;
        }

        static object Prop(object o, string name) =>
            o.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0)?.GetValue(o);
        static bool HasProp(object o, string name) => o.GetType().GetProperties().Any(p => p.Name == name && p.PropertyType == typeof(string));
        static string Source(ImageSource s) => s switch { FileImageSource f => f.File, UriImageSource u => u.Uri?.ToString(), _ => null };
        // A web view's page as its text: scripts and styles left out, each tag a "|" between texts.
        static string Html(string h) => Regex.Replace(Regex.Replace(h ?? "", "<(script|style).*?</\\1>|<[^>]+>", "|", RegexOptions.Singleline), @"\s*(\|\s*)+", " | ").Trim(' ', '|');
        static string Buttons(params string[] buttons) => string.Concat(buttons.Where(b => b != null).Select(b => $" [{b}]"));
        static string Q(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "").Replace("\n", "\\n") + "\"";
    }
}
