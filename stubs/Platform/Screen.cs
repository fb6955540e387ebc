// The phone platform stand-in: the text screen's picture of the page on screen. It walks the visible views
// generically and writes one plain line each; it also notes what a command can reach (tap, type, pick, ...).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DaltaRa.Platform
{
    /// <summary>Something on screen that a command can name.</summary>
    sealed class Target
    {
        public Element Element;   // the view, the ToolbarItem or, for a row, its cell or root view
        public string Name;       // x:Name
        public string Text;       // what the screen shows for it
        public string Key;        // an input's [key]
        public bool IsInput;
        public Span Span;         // a tappable span of the Label in Element
        // A row (#n).
        public int Row;
        public Element Owner;     // ListView, ItemsView, BindableLayout's layout or another items control
        public Cell Cell;
        public View RowView;
        public object Item;
        public int Group = -1;
        public int Index;
    }

    sealed class Screen
    {
        public readonly List<string> Lines = new List<string>();
        public readonly List<Target> Targets = new List<Target>();
        public readonly List<Target> Rows = new List<Target>();
        public readonly Dictionary<Element, Target> RowRoots = new Dictionary<Element, Target>(ReferenceEqualityComparer.Instance);
        public readonly List<Element> Refreshables = new List<Element>();
        public readonly List<Element> Rotators = new List<Element>();
        readonly List<(ListView list, Cell cell, object item)> appearing = new List<(ListView, Cell, object)>();
        readonly Dictionary<ListView, HashSet<object>> rendered = new Dictionary<ListView, HashSet<object>>(ReferenceEqualityComparer.Instance);
        readonly List<ItemsView> thresholds = new List<ItemsView>();

        List<string> current;
        int rows;

        public string Text => string.Join(Environment.NewLine, Lines);

        static readonly ConditionalWeakTable<ListView, HashSet<object>> appeared = new ConditionalWeakTable<ListView, HashSet<object>>();
        static readonly ConditionalWeakTable<Element, Dictionary<object, View>> realized = new ConditionalWeakTable<Element, Dictionary<object, View>>();
        static readonly ConditionalWeakTable<ItemsView, object> thresholdCounts = new ConditionalWeakTable<ItemsView, object>();
        static readonly ConcurrentDictionary<(Type, string), PropertyInfo> properties = new ConcurrentDictionary<(Type, string), PropertyInfo>();
        static readonly FieldInfo nameScopeValues = typeof(NameScope).GetField("_values", BindingFlags.NonPublic | BindingFlags.Instance);

        public static Screen Build()
        {
            var s = new Screen();
            s.current = s.Lines;
            try
            {
                s.Page();
            }
            catch (Exception e)
            {
                Phone.ReportError(e);
                s.current = s.Lines;
                s.Lines.Add("(the screen could not be drawn: " + OneLine(e.Message) + ")");
            }
            var alert = Dialogs.Current;
            if (alert != null) s.Lines.Add(alert.Line);
            return s;
        }

        /// <summary>Sends ItemAppearing for list rows shown for the first time (every row on this screen is on screen); returns how many.</summary>
        public int FireAppearing()
        {
            int fired = 0;
            foreach (var pair in rendered)
            {
                var seen = appeared.GetValue(pair.Key, _ => new HashSet<object>());
                seen.IntersectWith(pair.Value);
            }
            foreach (var (list, cell, item) in appearing)
            {
                var seen = appeared.GetValue(list, _ => new HashSet<object>());
                if (!seen.Add(item)) continue;
                try { list.SendCellAppearing(cell); }
                catch (Exception e) { Phone.ReportError(e); }
                fired++;
            }
            foreach (var items in thresholds)
            {
                int count = Count(items.ItemsSource);
                // The threshold event fires once for each new item count, wherever the list is
                // scrolled. Xamarin.Forms renderers raise RemainingItemsThresholdReached only when
                // scrolling brings the end within RemainingItemsThreshold items.
                if (thresholdCounts.TryGetValue(items, out var last) && (int)last == count) continue;
                thresholdCounts.AddOrUpdate(items, count);
                try { items.SendRemainingItemsThresholdReached(); }
                catch (Exception e) { Phone.ReportError(e); }
                fired++;
            }
            return fired;
        }

        void Page()
        {
            var chain = Pages.Chain();
            if (chain.Count == 0)
            {
                Emit("PAGE (no page)");
                return;
            }
            var presented = chain.OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented && f.Flyout != null);
            if (presented != null)
            {
                var menu = presented.Flyout;
                while (menu is IPageContainer<Page> c && c.CurrentPage != null && c.CurrentPage != menu) menu = c.CurrentPage;
                Emit(("MENU " + OneLine(menu.Title)).TrimEnd());
                Body(menu);
                return;
            }
            var leaf = chain[chain.Count - 1];
            var title = Enumerable.Reverse(chain).Select(p => p.Title).FirstOrDefault(t => !string.IsNullOrEmpty(t)) ?? "";
            var titleView = Enumerable.Reverse(chain).Select(NavigationPage.GetTitleView).FirstOrDefault(v => v != null);
            if (titleView != null) title = (title + " " + Inline(titleView)).Trim();
            Emit(("PAGE " + OneLine(title)).TrimEnd());
            foreach (var nav in chain.OfType<NavigationPage>())
            {
                var stack = nav.Navigation.NavigationStack;
                if (stack.Count > 1) Emit("NAV " + string.Join(" > ", stack.Select(p => OneLine(p.Title))));
            }
            foreach (var tabs in chain.OfType<MultiPage<Page>>())
                Emit("TABS " + string.Join(" | ", tabs.Children.Select(p => p == tabs.CurrentPage ? "[" + OneLine(Pages.TabTitle(p)) + "]" : OneLine(Pages.TabTitle(p)))));
            var toolbar = chain.SelectMany(p => p.ToolbarItems).Distinct().ToList();
            if (toolbar.Count > 0)
            {
                var shown = new List<string>();
                foreach (var item in toolbar)
                {
                    var text = !string.IsNullOrEmpty(item.Text) ? item.Text : Source(item.IconImageSource) ?? NameOf(item) ?? "item";
                    shown.Add(OneLine(text) + (item.IsEnabled ? "" : " (off)"));
                    Targets.Add(new Target { Element = item, Name = NameOf(item), Text = text });
                }
                Emit("TOOLBAR " + string.Join(" | ", shown));
            }
            Body(leaf);
        }

        void Body(Page page)
        {
            if (page is ContentPage content)
            {
                Walk(content.Content);
                return;
            }
            foreach (var child in ((IElementController)page).LogicalChildren)
                if (child is View view) Walk(view);
        }

        void Emit(string line)
        {
            if (!string.IsNullOrWhiteSpace(line)) current.Add(line);
        }

        Target Note(Element e, string text = null)
        {
            var t = new Target { Element = e, Name = NameOf(e), Text = text };
            Targets.Add(t);
            return t;
        }

        void Input(Element e, string key, string value)
        {
            var name = NameOf(e);
            key = name ?? key;
            int n = Targets.Count(t => t.IsInput && t.Key == key) + 1;   // the second and later of one key print as [key@n]
            Targets.Add(new Target { Element = e, Name = name, Key = key, IsInput = true, Text = value });
            Emit("[" + key + (n > 1 ? "@" + n : "") + "] " + value);
        }

        void Walk(Element e)
        {
            if (e == null) return;
            if (e is VisualElement ve && !ve.IsVisible) return;
            Notice(e);
            switch (e)
            {
                case Label label:
                {
                    var text = LabelText(label);
                    Note(label, text);
                    if (label.FormattedText != null)
                        foreach (var span in label.FormattedText.Spans)
                            if (span.GestureRecognizers.Count > 0)
                                Targets.Add(new Target { Element = label, Span = span, Text = span.Text, Name = NameOf(span) });
                    Emit(OneLine(text));
                    return;
                }
                case Button button:
                {
                    var text = !string.IsNullOrEmpty(button.Text) ? button.Text : Source(button.ImageSource) ?? "";
                    Note(button, text);
                    Emit(("BUTTON " + OneLine(text) + (button.IsEnabled ? "" : " (off)")).TrimEnd());
                    return;
                }
                case ImageButton imageButton:
                {
                    var text = Source(imageButton.Source) ?? "";
                    Note(imageButton, text);
                    Emit(("BUTTON " + text + (imageButton.IsEnabled ? "" : " (off)")).TrimEnd());
                    return;
                }
                case Image image:
                {
                    var text = Source(image.Source);
                    Note(image, text);
                    if (text != null) Emit("IMAGE " + text);
                    return;
                }
                case Entry entry:
                    Input(entry, OneLine(entry.Placeholder) is var p && p != "" ? p : "entry", Shown(entry.Text, entry.IsPassword, entry.Placeholder));
                    return;
                case Editor editor:
                    Input(editor, OneLine(editor.Placeholder) is var ep && ep != "" ? ep : "editor", Shown(editor.Text, false, editor.Placeholder));
                    return;
                case SearchBar search:
                    Input(search, OneLine(search.Placeholder) is var sp && sp != "" ? sp : "search", Shown(search.Text, false, search.Placeholder));
                    return;
                case Picker picker:
                {
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                    Input(picker, OneLine(picker.Title) is var pt && pt != "" ? pt : "picker",
                        OneLine(selected) + " (choices: " + string.Join(" | ", picker.Items.Select(OneLine)) + ")");
                    return;
                }
                case DatePicker date:
                    // The date is always written as yyyy-MM-dd and DatePicker.Format is ignored.
                    // Xamarin.Forms displays the date with Format, which defaults to "d".
                    Input(date, "date", date.Date.ToString("yyyy-MM-dd"));
                    return;
                case TimePicker time:
                    // The time is always written as hh:mm and TimePicker.Format is ignored.
                    // Xamarin.Forms displays the time with Format, which defaults to "t".
                    Input(time, "time", time.Time.ToString(@"hh\:mm"));
                    return;
                case CheckBox check:
                    Input(check, "check", check.IsChecked ? "[x]" : "[ ]");
                    return;
                case Switch toggle:
                    Input(toggle, "switch", toggle.IsToggled ? "on" : "off");
                    return;
                case RadioButton radio:
                    Input(radio, radio.GroupName ?? "radio", (radio.IsChecked ? "(o) " : "( ) ") + RadioText(radio));
                    return;
                case Slider slider:
                    Input(slider, "slider", slider.Value.ToString("0.##"));
                    return;
                case Stepper stepper:
                    Input(stepper, "stepper", stepper.Value.ToString("0.##"));
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) Emit("(loading)");
                    return;
                case WebView web:
                {
                    var text = web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? "(html) " + StripHtml(html.Html) : "";
                    Note(web, text);
                    Emit(("WEB " + OneLine(text)).TrimEnd());
                    return;
                }
                case ListView list:
                    ListRows(list);
                    return;
                case CarouselView carousel:
                    CarouselRow(carousel);
                    return;
                case ItemsView items:
                    ItemsRows(items);
                    return;
                case Layout layout:
                    Note(layout);
                    LayoutChildren(layout);
                    return;
                default:
                    Generic(e, Note(e));
                    return;
            }
        }

        /// <summary>What any visible view may offer: a RefreshCommand, a SelectedIndex, a SelectedDate.</summary>
        void Notice(Element e)
        {
            var type = e.GetType();
            if (e is ListView lv ? (lv.IsPullToRefreshEnabled || lv.RefreshCommand != null)
                : e is RefreshView || Property(type, "RefreshCommand", typeof(ICommand))?.GetValue(e) != null)
                Refreshables.Add(e);
            if (e is CarouselView || (!(e is Picker) && Property(type, "SelectedIndex", typeof(int))?.CanWrite == true))
                Rotators.Add(e);
            var date = Property(type, "SelectedDate", typeof(DateTime)) ?? Property(type, "SelectedDate", typeof(DateTime?));
            if (date != null && date.CanWrite && !(e is DatePicker))
            {
                var value = date.GetValue(e) as DateTime?;
                Input(e, "calendar", value.HasValue ? value.Value.ToString("yyyy-MM-dd") : "(none)");
            }
        }

        void LayoutChildren(Layout layout)
        {
            var children = ((IElementController)layout).LogicalChildren.ToList();
            if (layout is Grid)
                children = children.Select((c, i) => (c, i))
                    .OrderBy(x => Grid.GetRow(x.c)).ThenBy(x => Grid.GetColumn(x.c)).ThenBy(x => x.i)
                    .Select(x => x.c).ToList();
            var source = BindableLayout.GetItemsSource(layout);
            // An items control that shows its rows in a layout of its own (the tree view) numbers them too.
            bool rowsPanel = layout.Parent is ContentView host && Property(host.GetType(), "ItemsSource", typeof(object)) != null;
            if (rowsPanel || (source != null && Count(source) > 0))
            {
                var items = source?.Cast<object>().ToList() ?? new List<object>();
                for (int i = 0; i < children.Count; i++)
                    if (children[i] is View view && view.IsVisible)
                        Row(new Target { Owner = layout, RowView = view, Element = view, Item = i < items.Count ? items[i] : view.BindingContext, Index = i }, () => Walk(view));
                return;
            }
            foreach (var child in children) Walk(child);
        }

        void Generic(Element e, Target note)
        {
            var type = e.GetType();
            var source = Property(type, "ItemsSource", typeof(IEnumerable))?.GetValue(e) as IEnumerable;
            var template = Property(type, "ItemTemplate", typeof(DataTemplate))?.GetValue(e) as DataTemplate;
            int before = current.Count;
            if (source != null && template != null)
            {
                int i = 0;
                foreach (var item in source.Cast<object>().ToList())
                {
                    var view = Realize(e, item, template);
                    if (view != null && view.IsVisible)
                        Row(new Target { Owner = e, RowView = view, Element = view, Item = item, Index = i }, () => Walk(view));
                    i++;
                }
            }
            else
            {
                foreach (var child in ((IElementController)e).LogicalChildren)
                    if (child is VisualElement) Walk(child);
            }
            if (current.Count > before) return;
            var text = Property(type, "Text", typeof(string))?.GetValue(e) as string;
            if (!string.IsNullOrWhiteSpace(text))
            {
                note.Text ??= text;
                Emit(OneLine(text));
                return;
            }
            // A video player: its source's URI.
            if (Property(type, "Source", typeof(Element))?.GetValue(e) is Element video && Property(video.GetType(), "Uri", typeof(string))?.GetValue(video) is string uri)
                Emit("VIDEO " + uri);
        }

        void ListRows(ListView list)
        {
            Note(list);
            if (list.HeaderElement is VisualElement header) Walk(header);
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var seen = new HashSet<object>();
            rendered[list] = seen;
            if (!list.IsGroupingEnabled)
            {
                for (int i = 0; i < templated.Count; i++) ListRow(list, templated[i], -1, i, seen);
            }
            else
            {
                for (int g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    if (group == null) continue;
                    var headerCell = group.HeaderContent;
                    if (headerCell != null)
                    {
                        var saved = current;
                        current = new List<string>();
                        CellContent(headerCell);
                        var text = string.Join(" | ", current);
                        current = saved;
                        Emit(text.Length > 0 ? "-- " + text + " --" : "");
                    }
                    for (int i = 0; i < group.Count; i++) ListRow(list, group[i], g, i, seen);
                }
            }
            if (list.FooterElement is VisualElement footer) Walk(footer);
        }

        void ListRow(ListView list, Cell cell, int group, int index, HashSet<object> seen)
        {
            if (cell == null) return;
            if (cell is ViewCell vc && (vc.View == null || !vc.View.IsVisible)) return;
            var item = cell.BindingContext;
            var row = new Target { Owner = list, Cell = cell, Element = cell, RowView = (cell as ViewCell)?.View, Item = item, Group = group, Index = index };
            Row(row, () => CellContent(cell));
            if (item != null)
            {
                seen.Add(item);
                appearing.Add((list, cell, item));
            }
        }

        void CellContent(Cell cell)
        {
            switch (cell)
            {
                case ViewCell vc:
                    Walk(vc.View);
                    break;
                case ImageCell ic:
                    if (Source(ic.ImageSource) is string src) Emit("IMAGE " + src);
                    Emit(OneLine(ic.Text));
                    Emit(OneLine(ic.Detail));
                    break;
                case TextCell tc:
                    Emit(OneLine(tc.Text));
                    Emit(OneLine(tc.Detail));
                    break;
                case SwitchCell sc:
                    Emit(OneLine(sc.Text) + " " + (sc.On ? "on" : "off"));
                    break;
                case EntryCell ec:
                    Emit("[" + OneLine(ec.Label) + "] " + OneLine(ec.Text));
                    break;
            }
        }

        void ItemsRows(ItemsView items)
        {
            Note(items);
            var structured = items as StructuredItemsView;
            if (structured != null) HeaderOrFooter(items, structured.Header, structured.HeaderTemplate);
            var source = items.ItemsSource;
            if (source == null || Count(source) == 0)
            {
                HeaderOrFooter(items, items.EmptyView, items.EmptyViewTemplate);
            }
            else if (items is GroupableItemsView groupable && groupable.IsGrouped)
            {
                int g = 0;
                foreach (var group in source.Cast<object>().ToList())
                {
                    HeaderOrFooter(items, group, groupable.GroupHeaderTemplate, true);
                    int i = 0;
                    if (group is IEnumerable inner)
                        foreach (var item in inner.Cast<object>().ToList())
                            ItemRow(items, item, g, i++);
                    g++;
                }
            }
            else
            {
                int i = 0;
                foreach (var item in source.Cast<object>().ToList()) ItemRow(items, item, -1, i++);
                if (items.RemainingItemsThreshold >= 0) thresholds.Add(items);
            }
            if (structured != null) HeaderOrFooter(items, structured.Footer, structured.FooterTemplate);
        }

        void ItemRow(ItemsView items, object item, int group, int index)
        {
            var view = Realize(items, item, items.ItemTemplate);
            if (view == null || !view.IsVisible) return;
            Row(new Target { Owner = items, RowView = view, Element = view, Item = item, Group = group, Index = index }, () => Walk(view));
        }

        void CarouselRow(CarouselView carousel)
        {
            Note(carousel);
            var items = carousel.ItemsSource?.Cast<object>().ToList();
            if (items == null || items.Count == 0)
            {
                HeaderOrFooter(carousel, carousel.EmptyView, carousel.EmptyViewTemplate);
                return;
            }
            int position = Math.Max(0, Math.Min(items.Count - 1, carousel.Position));
            var view = Realize(carousel, items[position], carousel.ItemTemplate);
            if (view != null && view.IsVisible)
                Row(new Target { Owner = carousel, RowView = view, Element = view, Item = items[position], Index = position }, () => Walk(view));
            Emit("(" + (position + 1) + " of " + items.Count + ")");
        }

        void HeaderOrFooter(Element owner, object content, DataTemplate template, bool group = false)
        {
            if (content == null) return;
            if (template != null)
            {
                var view = Realize(owner, content, template);
                if (group) { var saved = current; current = new List<string>(); Walk(view); var text = string.Join(" | ", current); current = saved; Emit(text.Length > 0 ? "-- " + text + " --" : ""); }
                else Walk(view);
            }
            else if (content is View view) Walk(view);
            else if (!(content is IEnumerable) || content is string) Emit(group ? "-- " + OneLine(content.ToString()) + " --" : OneLine(content.ToString()));
        }

        /// <summary>The item's view from the template, made once per item and kept while the control lives.</summary>
        static View Realize(Element owner, object item, DataTemplate template)
        {
            if (item == null) return null;
            var views = realized.GetValue(owner, _ => new Dictionary<object, View>());
            if (views.TryGetValue(item, out var view)) return view;
            if (template == null)
            {
                view = new Label { Text = item.ToString() };
            }
            else
            {
                var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, owner) : template;
                var content = chosen?.CreateContent();
                view = content as View ?? (content as ViewCell)?.View;
                if (view == null) return null;
            }
            view.BindingContext = item;
            if (owner is ItemsView items) items.AddLogicalChild(view);
            else view.Parent = owner;
            views[item] = view;
            return view;
        }

        void Row(Target row, Action content)
        {
            var saved = current;
            current = new List<string>();
            content();
            var text = string.Join(" | ", current);
            current = saved;
            row.Row = ++rows;
            row.Text = text;
            Targets.Add(row);
            Rows.Add(row);
            if (row.RowView != null) RowRoots[row.RowView] = row;
            if (row.Cell != null) RowRoots[row.Cell] = row;
            Emit("#" + row.Row + " " + text);
        }

        string Inline(View view)
        {
            var saved = current;
            current = new List<string>();
            Walk(view);
            var text = string.Join(" ", current);
            current = saved;
            return text;
        }

        static string LabelText(Label label)
        {
            var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            return label.TextType == TextType.Html ? StripHtml(text) : text;
        }

        string RadioText(RadioButton radio)
        {
            if (radio.Content is View view) return Inline(view);
            return OneLine(radio.Content?.ToString() ?? radio.Value?.ToString());
        }

        static string Shown(string text, bool password, string placeholder)
        {
            if (string.IsNullOrEmpty(text)) return string.IsNullOrEmpty(placeholder) ? "" : "(" + OneLine(placeholder) + ")";
            return password ? new string('*', text.Length) : OneLine(text);
        }

        public static string Source(ImageSource source)
        {
            switch (source)
            {
                case null: return null;
                case FileImageSource file: return string.IsNullOrEmpty(file.File) ? null : file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case FontImageSource font: return font.Glyph;
                case StreamImageSource _: return "(stream)";
                default: return source.ToString();
            }
        }

        public static string NameOf(Element e)
        {
            if (nameScopeValues != null)
                for (Element a = e; a != null; a = a.Parent)
                    if (NameScope.GetNameScope(a) is NameScope scope
                        && nameScopeValues.GetValue(scope) is Dictionary<object, string> values
                        && values.TryGetValue(e, out var name))
                        return name;
            return string.IsNullOrEmpty(e.StyleId) ? null : e.StyleId;
        }

        public static PropertyInfo Property(Type type, string name, Type propertyType)
            => properties.GetOrAdd((type, name + ":" + propertyType.FullName), _ =>
            {
                try
                {
                    var p = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                    return p != null && Fits(p, propertyType) ? p : null;
                }
                catch (AmbiguousMatchException)
                {
                    return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name && Fits(p, propertyType));
                }
            });

        // A value type must match exactly (DateTime is not DateTime?); a reference type may be more derived (Command for ICommand).
        static bool Fits(PropertyInfo p, Type wanted)
            => p.GetIndexParameters().Length == 0 && p.GetMethod != null && p.GetMethod.IsPublic
               && (wanted.IsValueType ? p.PropertyType == wanted : wanted.IsAssignableFrom(p.PropertyType));

        static int Count(IEnumerable source)
        {
            if (source == null) return 0;
            if (source is ICollection c) return c.Count;
            int n = 0;
            foreach (var _ in source) n++;
            return n;
        }

        public static string OneLine(string text)
            => text == null ? "" : Regex.Replace(text, @"\s+", " ").Trim();

        public static string StripHtml(string html)
        {
            if (string.IsNullOrEmpty(html)) return html;
            var text = Regex.Replace(html, @"<(br|/p|/div|/li)\s*/?>", " ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return System.Net.WebUtility.HtmlDecode(text);
        }

        public static bool Same(string a, string b)
            => a != null && b != null && string.Equals(OneLine(a), OneLine(b), StringComparison.OrdinalIgnoreCase);

        public static bool Contains(string text, string part)
            => !string.IsNullOrEmpty(part) && text != null && OneLine(text).IndexOf(OneLine(part), StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
