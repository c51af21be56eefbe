// Part of the Xamarin.Forms platform stand-in: the text screen's rendering of pages, elements and lists.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsPlatform
{
    public sealed partial class Screen
    {
        private readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _realised =
            new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        private readonly ConditionalWeakTable<object, object> _told = new ConditionalWeakTable<object, object>();
        private List<object> _targets = new List<object>();
        private List<(int Number, string Text)> _lines = new List<(int, string)>();
        private Dictionary<Element, Item> _items = new Dictionary<Element, Item>();
        private List<Action> _afterRender = new List<Action>();

        private sealed record Tab(TabbedPage Tabs, Page Page);

        private sealed record Item(Element Owner, int Index, object Value, Cell Cell);

        /// <summary>
        /// The screen as indented text: the shown page, the top overlay page and a pending alert,
        /// every element numbered for tap and type until the next rendering.
        /// </summary>
        public string Render() => _ui.Invoke(() =>
        {
            Reconcile();
            _targets = new List<object>();
            _lines = new List<(int, string)>();
            _items = new Dictionary<Element, Item>();
            _afterRender = new List<Action>();
            var main = Application.Current?.MainPage;
            if (main == null)
                Line(0, "(no page)");
            else
                WritePage(main, 0);
            var overlay = Overlays?.Invoke()?.LastOrDefault();
            if (overlay != null)
            {
                Line(0, "popup:");
                WritePage(overlay, 1);
            }
            var dialog = Dialog;
            if (dialog != null)
            {
                string title = (dialog as AlertArguments)?.Title ?? (dialog as ActionSheetArguments)?.Title ?? (dialog as PromptArguments)?.Title;
                string message = (dialog as AlertArguments)?.Message ?? (dialog as PromptArguments)?.Message;
                Line(0, (dialog is AlertArguments ? "alert: " : dialog is PromptArguments ? "prompt: " : "action sheet: ")
                    + Quote(title) + (message == null ? "" : " " + Quote(message)));
                Line(1, "answer: " + string.Join(" | ", Buttons(dialog).Select(b => b.Text)) + (dialog is PromptArguments ? " (or the text)" : ""));
            }
            // Rows and thresholds reached are told after the walk, as the app may then change its lists.
            _afterRender.ForEach(_ui.BeginInvoke);
            return string.Concat(_lines.Select(l => l.Text + Environment.NewLine));
        }, false);

        private void Line(int depth, string text) => _lines.Add((0, new string(' ', 2 * depth) + text));

        private void Target(int depth, object target, string text)
        {
            _targets.Add(target);
            _lines.Add((_targets.Count, $"{new string(' ', 2 * depth)}{_targets.Count}. {text}"));
        }

        private static string Quote(string text) =>
            "\"" + string.Join(" ", (text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) + "\"";

        /// <summary>The names of the icon-font glyphs a text holds, as " (icon Name)"; empty for none.</summary>
        private static string Icons(string text)
        {
            var names = (text ?? "").Where(Glyphs.ContainsKey).Select(c => Glyphs[c]).ToList();
            return names.Count == 0 ? "" : " (icon " + string.Join(", ", names) + ")";
        }

        private static string Name(Page page) =>
            page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " " + Quote(page.Title));

        /// <summary>A page through its navigation stack, tabs and flyout, as they are shown.</summary>
        private void WritePage(Page page, int depth)
        {
            if (page is NavigationPage navigation)
            {
                Line(depth, "navigation: " + string.Join(" > ", navigation.Navigation.NavigationStack.Select(Name)));
                WritePage(navigation.CurrentPage, depth);
            }
            else if (page is TabbedPage tabs)
            {
                foreach (var child in tabs.Children)
                    Target(depth, new Tab(tabs, child), "tab " + Name(child) + (child == tabs.CurrentPage ? " (shown)" : ""));
                WritePage(tabs.CurrentPage, depth);
            }
            else if (page is FlyoutPage flyout)
            {
                if (flyout.IsPresented && flyout.Flyout != null)
                {
                    Line(depth, "flyout:");
                    WritePage(flyout.Flyout, depth + 1);
                    Line(depth, "detail:");
                }
                WritePage(flyout.Detail, depth);
            }
            else if (page != null)
            {
                Line(depth, "page " + Name(page) + (page.IsBusy ? " (busy)" : ""));
                WriteChildren(page, depth + 1);
            }
        }

        private void WriteChildren(Element element, int depth)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                WriteElement(child, depth);
        }

        /// <summary>A visible element on its numbered line when it shows something or takes taps, then its children.</summary>
        private void WriteElement(Element element, int depth)
        {
            if (!(element is VisualElement visual) || !visual.IsVisible)
                return;
            // A shown scroll view scrolls at once when asked, as its renderer would, so ScrollToAsync ends.
            if (element is ScrollView scroll && Once(scroll, -1))
                scroll.ScrollToRequested += (sender, e) =>
                {
                    if (e.Mode == ScrollToMode.Position)
                        ((IScrollViewController)scroll).SetScrolledPosition(e.ScrollX, e.ScrollY);
                    ((IScrollViewController)scroll).SendScrollFinished();
                };
            // A shown web view loads its page as its renderer would, then tells the app it has navigated.
            if (element is WebView web && web.Source is UrlWebViewSource page && Once(web, RuntimeHelpers.GetHashCode(page)))
                _afterRender.Add(() => web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, page, page.Url, WebNavigationResult.Success)));
            string text = Describe(element, out bool leaf);
            bool list = element is ItemsView || element is ListView;
            bool tappable = _taps.Any(t => t.Takes(element))
                || (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().Any() == true;
            string flags = Flags(visual);
            if (text != null || tappable || list || flags != null)
            {
                // Library types read as their Xamarin.Forms kind (a styled Entry is an Entry), containers by their own name.
                var type = element.GetType();
                while (type.Namespace != "Xamarin.Forms" && (leaf || list))
                    type = type.BaseType;
                Target(depth++, element, (type == typeof(View) ? element.GetType() : type).Name + (text == null ? "" : " " + text) + (tappable ? " (tap)" : "")
                    + (visual.IsEnabled ? "" : " (disabled)") + flags + Icons(text));
            }
            if (element is ListView listView)
                WriteList(listView, depth);
            else if (element is CarouselView carousel)
                WriteCarousel(carousel, depth);
            else if (element is StructuredItemsView items)
                WriteItems(items, depth);
            else if (!leaf)
                WriteChildren(element, depth);
        }

        /// <summary>
        /// What an element shows only by its look (a colour set by a trigger, a bare marker): the paths of
        /// its data triggers for True and of its style's visibility binding that are true now, as " [IsNew]".
        /// </summary>
        private static string Flags(VisualElement element)
        {
            var bindings = element.Triggers.Concat(element.Style?.Triggers ?? new List<TriggerBase>()).OfType<DataTrigger>()
                .Where(t => $"{t.Value}" == "True").Select(t => t.Binding)
                .Concat(element.Style?.Setters.Where(s => s.Property == VisualElement.IsVisibleProperty).Select(s => s.Value as BindingBase)
                    ?? new BindingBase[0]);
            var paths = bindings.OfType<Binding>().Where(b => b.Source == null && b.Converter == null && Equals(Read(element.BindingContext, b.Path), true))
                .Select(b => b.Path).Distinct().ToList();
            return paths.Count == 0 ? null : " [" + string.Join(", ", paths) + "]";
        }

        /// <summary>The value at a binding's dotted path from an object (null where a part is missing).</summary>
        private static object Read(object value, string path)
        {
            foreach (var name in (path ?? "").Split('.'))
                value = value?.GetType().GetProperty(name)?.GetValue(value);
            return value;
        }

        /// <summary>What an element shows (null for nothing); leaf elements have no children to show.</summary>
        private static string Describe(Element element, out bool leaf)
        {
            leaf = true;
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    return string.IsNullOrWhiteSpace(text) ? null : Quote(text);
                case Button button:
                    return Quote(button.Text);
                case InputView input:
                    return (string.IsNullOrEmpty(input.Text) ? "\"\"" : Quote((input as Entry)?.IsPassword == true ? new string('*', input.Text.Length) : input.Text))
                        + (string.IsNullOrEmpty(input.Text) && !string.IsNullOrEmpty(input.Placeholder) ? $" ({input.Placeholder})" : "");
                case Switch toggle:
                    return toggle.IsToggled ? "on" : "off";
                case CheckBox check:
                    return check.IsChecked ? "[x]" : "[ ]";
                case DatePicker date:
                    // A picker with a nullable date (a library's or the app's) shows nothing until one is picked.
                    var nullable = date.GetType().GetProperty("NullableDate");
                    return nullable != null && nullable.GetValue(date) == null ? "\"\"" : date.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                case Picker picker:
                    return (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? Quote(picker.Items[picker.SelectedIndex])
                        : $"({picker.Title})") + " [" + string.Join(" | ", picker.Items) + "]";
                case Slider slider:
                    return slider.Value.ToString(CultureInfo.InvariantCulture);
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "running" : null;
                case WebView web:
                    return (web.Source as UrlWebViewSource)?.Url ?? "(html)";
                case BoxView _:
                    return null;
                case Layout _:
                case ItemsView _:
                case ListView _:
                    leaf = false;
                    return (element as RefreshView)?.IsRefreshing == true ? "refreshing" : null;
                default:
                    // An Image, or a view of another library showing an image source.
                    var source = (element as Image)?.Source ?? element.GetType().GetProperty("Source")?.GetValue(element) as ImageSource;
                    return source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri?.ToString()
                        : source == null || source is FontImageSource ? null : "(" + source.GetType().Name + ")";
            }
        }

        private void WriteItem(Element owner, int index, object value, Cell cell, Element view, bool selected, int depth)
        {
            var item = new Item(owner, index, value, cell);
            Target(depth, item, $"item {index + 1}" + (selected ? " (selected)" : ""));
            if (view != null)
            {
                _items[view] = item;
                WriteElement(view, depth + 1);
            }
        }

        private void WriteHeader(object header, int depth)
        {
            if (header is View view)
                WriteElement(view, depth);
            else if (header is string text)
                Line(depth, Quote(text));
        }

        /// <summary>
        /// The views of an items view's items, realised from its template (or selector) with the
        /// item as binding context and kept while the item stays; shown are those of the indexes given.
        /// </summary>
        private List<View> Realise(ItemsView owner, IList<object> values, IEnumerable<int> shown)
        {
            _realised.TryGetValue(owner, out var old);
            var now = new Dictionary<object, View>();
            foreach (var value in values.Where(v => v != null && old?.ContainsKey(v) == true))
                now[value] = old[value];
            var views = new List<View>();
            foreach (var value in shown.Select(i => values[i]))
            {
                if (value == null || !now.TryGetValue(value, out var view))
                {
                    var template = owner.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(value, owner) : owner.ItemTemplate;
                    view = template?.CreateContent() as View ?? new Label { Text = value?.ToString() };
                    view.BindingContext = value;
                    owner.AddLogicalChild(view);
                    if (value != null)
                        now[value] = view;
                }
                views.Add(view);
            }
            foreach (var gone in old?.Where(o => !now.ContainsKey(o.Key)) ?? new KeyValuePair<object, View>[0])
                owner.RemoveLogicalChild(gone.Value);
            _realised.AddOrUpdate(owner, now);
            return views;
        }

        /// <summary>A CollectionView: header, every item, footer; the threshold counts as reached once per item count.</summary>
        private void WriteItems(StructuredItemsView owner, int depth)
        {
            var values = owner.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var views = Realise(owner, values, Enumerable.Range(0, values.Count));
            WriteHeader(owner.Header, depth);
            for (int i = 0; i < values.Count; i++)
                WriteItem(owner, i, values[i], null, views[i], values[i] != null && Equals((owner as SelectableItemsView)?.SelectedItem, values[i]), depth);
            WriteHeader(values.Count == 0 ? owner.EmptyView : null, depth);
            WriteHeader(owner.Footer, depth);
            if (owner.RemainingItemsThreshold >= 0 && values.Count > 0 && Once(owner, values.Count))
                _afterRender.Add(owner.SendRemainingItemsThresholdReached);
        }

        /// <summary>A CarouselView shows its current item.</summary>
        private void WriteCarousel(CarouselView owner, int depth)
        {
            var values = owner.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            int position = values.Contains(owner.CurrentItem) ? values.IndexOf(owner.CurrentItem) : owner.Position;
            bool any = position >= 0 && position < values.Count;
            var views = Realise(owner, values, any ? new[] { position } : new int[0]);
            // It moves where the app's ScrollTo asks, as its renderer would.
            if (Once(owner, -1))
                owner.ScrollToRequested += (sender, e) => Move(owner, e.Mode == ScrollToMode.Element
                    ? owner.ItemsSource.Cast<object>().ToList().IndexOf(e.Item) : e.Index);
            if (any)
            {
                Line(depth, $"position {position + 1}/{values.Count} (type a position)");
                WriteItem(owner, position, values[position], null, views[0], false, depth);
            }
            WriteHeader(values.Count == 0 ? owner.EmptyView : null, depth);
        }

        /// <summary>Shows a carousel's item at the index, as a swipe would.</summary>
        private static void Move(CarouselView carousel, int index)
        {
            var values = carousel.ItemsSource?.Cast<object>().ToList();
            if (values == null || index < 0 || index >= values.Count)
                return;
            carousel.Position = index;
            carousel.CurrentItem = values[index];
        }

        /// <summary>A ListView: header, its templated cells (each told once that it appeared), footer.</summary>
        private void WriteList(ListView owner, int depth)
        {
            WriteHeader(owner.HeaderElement, depth);
            var cells = ((ITemplatedItemsView<Cell>)owner).TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                var text = cell as TextCell;
                var view = text != null ? new Label { Text = text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " / " + text.Detail) } : (cell as ViewCell)?.View;
                WriteItem(owner, i, cell.BindingContext, cell, view, cell.BindingContext != null && Equals(owner.SelectedItem, cell.BindingContext), depth);
                if (Once(cell, 0))
                    _afterRender.Add(() => owner.SendCellAppearing(cell));
            }
            WriteHeader(owner.FooterElement, depth);
        }

        /// <summary>True the first time for this object and count.</summary>
        private bool Once(object owner, int count)
        {
            if (_told.TryGetValue(owner, out var last) && (int)last == count)
                return false;
            _told.AddOrUpdate(owner, count);
            return true;
        }
    }
}
