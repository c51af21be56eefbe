// Part of the Xamarin.Forms platform stand-in: the text screen's lifecycle, dialogs, commands and loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsPlatform
{
    /// <summary>
    /// The phone's screen as text: it shows what renderers would (the shown page, the top overlay
    /// page, a pending alert), sends Appearing and Disappearing as pages come and go, and runs typed
    /// commands: tap N, type N TEXT, pull N, back, answer TEXT, quit and those the host adds.
    /// </summary>
    public sealed partial class Screen : IDisposable
    {
        private readonly UiThread _ui;
        private readonly TextWriter _output;
        private readonly SortedDictionary<string, (string Usage, Action<string> Run)> _commands =
            new SortedDictionary<string, (string, Action<string>)>();
        private readonly List<(Func<Element, bool> Takes, Action<Element> Tap)> _taps = new List<(Func<Element, bool>, Action<Element>)>();
        private readonly List<object> _dialogs = new List<object>();
        private readonly AutoResetEvent _changed = new AutoResetEvent(false);
        private List<Page> _shown = new List<Page>();
        private string _printed;
        private volatile bool _disposed;
        private volatile bool _quit;
        private volatile bool _running;

        /// <summary>
        /// A screen on the platform's UI thread (after <see cref="TextPlatform.Init"/>). With an
        /// output it prints itself whenever it changes; without one it is read with <see cref="Render"/>.
        /// </summary>
        public Screen(TextWriter output = null)
        {
            _ui = TextPlatform.UiThread ?? throw new InvalidOperationException("TextPlatform.Init has not run");
            _output = output;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Open(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Open(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => Open(args));
            _ui.WorkDone += OnWorkDone;
            // A first round of work, after which the pages already shown get their Appearing.
            _ui.BeginInvoke(() => { });
            TextPlatform.Message += Report;
            if (output != null)
            {
                _ui.UnhandledException += OnUnhandledException;
                new Thread(PrintChanges) { IsBackground = true, Name = "screen" }.Start();
            }
        }

        /// <summary>The pages shown over the app's page (a popup stack), bottom first.</summary>
        public Func<IEnumerable<Page>> Overlays { get; set; }

        /// <summary>Called on back when the top overlay page did not handle the button itself.</summary>
        public Action<Page> OverlayBack { get; set; }

        /// <summary>The names of an icon font's glyphs, named after a text that holds one (a phone draws the icon).</summary>
        public static IDictionary<char, string> Glyphs { get; set; } = new Dictionary<char, string>();

        /// <summary>How to tap an element type the screen doesn't know (a control of another library), where it takes taps.</summary>
        public void AddTap<T>(Action<T> tap, Func<T, bool> takes = null) where T : Element =>
            _taps.Add((e => e is T t && (takes == null || takes(t)), e => tap((T)e)));

        /// <summary>Adds a typed command; it runs on the UI thread with the rest of the line.</summary>
        public void AddCommand(string name, string usage, Action<string> run) => _commands[name] = (usage, run);

        /// <summary>Waits until the app's work on the UI thread is done, or only waits for an alert's answer.</summary>
        public bool WaitIdle(TimeSpan? timeout = null) => _ui.WaitIdle(timeout ?? TimeSpan.FromSeconds(15), () => Dialog != null);

        /// <summary>
        /// Runs a command line on the UI thread, returning when its synchronous part is done. Numbers
        /// are those of the last rendering; a bad command or number throws ArgumentException.
        /// </summary>
        public void Execute(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            string name = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1].Trim() : "";
            var args = rest.Split(new[] { ' ' }, 2);
            if (name == "tap")
                _ui.Invoke(() => Tap(Target(rest)));
            else if (name == "type")
                _ui.Invoke(() => Type(Target(args[0]), args.Length > 1 ? args[1] : ""));
            else if (name == "pull")
                _ui.Invoke(() => Pull(Target(rest)));
            else if (name == "back")
                _ui.Invoke(Back);
            else if (name == "answer")
                _ui.Invoke(() => Answer(rest));
            else if (name == "quit")
                Quit();
            else if (_commands.TryGetValue(name, out var command))
                _ui.Invoke(() => command.Run(rest));
            else
                throw new ArgumentException("commands: tap N | type N TEXT | pull N | back | answer TEXT | "
                    + string.Concat(_commands.Values.Select(c => c.Usage + " | ")) + "quit");
        }

        /// <summary>
        /// The screen loop: prints the screen, then runs a command a line until quit or the end of
        /// input, printing the screen again once the app is idle.
        /// </summary>
        public void Run(TextReader input = null)
        {
            bool echo = input != null || Console.IsInputRedirected;
            input = input ?? Console.In;
            WaitIdle();
            Print();
            for (string line; !_quit && (line = input.ReadLine()?.Trim()) != null;)
            {
                if (line.Length == 0)
                    continue;
                if (echo)
                    Write("> " + line);
                _running = true;
                WaitIdle();
                try
                {
                    Execute(line);
                    // What stays a while before the app is done (a toast, a slow load) is shown meanwhile.
                    for (int waits = 0; waits < 30 && !WaitIdle(TimeSpan.FromMilliseconds(500)); waits++)
                        if (_ui.QuietMilliseconds >= 300)
                            Print();
                    if (!_quit && !Print())
                        Write("(no change)");
                }
                catch (Exception e)
                {
                    Write("! " + e.Message);
                }
                _running = false;
            }
        }

        public void Dispose()
        {
            _disposed = true;
            _changed.Set();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            _ui.WorkDone -= OnWorkDone;
            _ui.UnhandledException -= OnUnhandledException;
            TextPlatform.Message -= Report;
        }

        private void Quit() => _quit = true;

        private void OnWorkDone()
        {
            Reconcile();
            _changed.Set();
        }

        private void OnUnhandledException(Exception e) => Write("! unhandled " + e.GetType().Name + ": " + e.Message);

        private void Report(string text) => Write("(" + text + ")");

        private void Write(string text)
        {
            lock (_changed)
                _output?.WriteLine(text);
        }

        /// <summary>Prints the screen if it differs from what was printed last.</summary>
        private bool Print()
        {
            lock (_changed)
            {
                string text = _output == null ? null : Render();
                if (text == _printed)
                    return false;
                _printed = text;
                _output.Write(text + new string('-', 40) + Environment.NewLine);
                _output.Flush();
                return true;
            }
        }

        /// <summary>Prints changes made between commands, once the UI thread has been quiet a moment.</summary>
        private void PrintChanges()
        {
            while (!_disposed)
            {
                _changed.WaitOne();
                while (!_disposed && _ui.QuietMilliseconds < 150)
                    Thread.Sleep(25);
                if (!_disposed && !_running)
                    Print();
            }
        }

        /// <summary>
        /// What renderers do as pages come and go (Xamarin.Forms' core only passes a container's
        /// Appearing on to its current page): pages no longer shown get Disappearing, inner first;
        /// shown pages are enabled, so their alerts are sent, and get Appearing, outer first.
        /// </summary>
        private void Reconcile()
        {
            var shown = new List<Page>();
            void Add(Page page)
            {
                if (page == null || shown.Contains(page))
                    return;
                shown.Add(page);
                Add((page as IPageContainer<Page>)?.CurrentPage);
                Add((page as FlyoutPage)?.IsPresented == true ? ((FlyoutPage)page).Flyout : null);
                Add((page as FlyoutPage)?.Detail);
            }
            Add(Application.Current?.MainPage);
            foreach (var overlay in Overlays?.Invoke() ?? new Page[0])
                Add(overlay);
            var gone = _shown.Where(p => !shown.Contains(p)).Reverse().ToList();
            _shown = shown;
            gone.ForEach(p => p.SendDisappearing());
            foreach (var page in shown)
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
        }

        private void Open(object dialog)
        {
            lock (_dialogs)
                _dialogs.Add(dialog);
        }

        private object Dialog
        {
            get { lock (_dialogs) return _dialogs.LastOrDefault(); }
        }

        /// <summary>A dialog's buttons, each with what choosing it does.</summary>
        private static List<(string Text, Action Choose)> Buttons(object dialog, string typed = null)
        {
            var alert = dialog as AlertArguments;
            var sheet = dialog as ActionSheetArguments;
            var prompt = dialog as PromptArguments;
            var buttons = new List<(string Text, Action Choose)>
            {
                (alert?.Accept, () => alert.SetResult(true)),
                (alert?.Cancel, () => alert.SetResult(false)),
                (prompt?.Accept, () => prompt.SetResult(typed)),
                (prompt?.Cancel, () => prompt.SetResult(null)),
            };
            foreach (var button in sheet == null ? new string[0] : sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel))
                buttons.Add((button, () => sheet.SetResult(button)));
            return buttons.Where(b => b.Text != null).ToList();
        }

        private void Close(object dialog, Action choose)
        {
            lock (_dialogs)
                _dialogs.Remove(dialog);
            choose();
        }

        /// <summary>Chooses a dialog button by its text or number; a prompt takes the text typed, or its cancel.</summary>
        private void Answer(string text)
        {
            var dialog = Dialog ?? throw new ArgumentException("no alert is open");
            var buttons = Buttons(dialog, text);
            int index = buttons.FindIndex(b => string.Equals(b.Text, text, StringComparison.CurrentCultureIgnoreCase));
            if (dialog is PromptArguments)
                index = index == buttons.Count - 1 ? index : 0;
            else if (index < 0 && int.TryParse(text, out int number) && number >= 1 && number <= buttons.Count)
                index = number - 1;
            if (index < 0)
                throw new ArgumentException("answer one of: " + string.Join(", ", buttons.Select(b => b.Text)));
            Close(dialog, buttons[index].Choose);
        }

        /// <summary>The hardware back button: cancels an alert, else goes to the top overlay, the drawer or the page.</summary>
        private void Back()
        {
            var dialog = Dialog;
            var overlay = Overlays?.Invoke()?.LastOrDefault();
            var drawer = _shown.OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented && f.CanChangeIsPresented);
            if (dialog != null)
                Close(dialog, () =>
                {
                    (dialog as AlertArguments)?.SetResult(false);
                    (dialog as ActionSheetArguments)?.SetResult(((ActionSheetArguments)dialog).Cancel);
                    (dialog as PromptArguments)?.SetResult(null);
                });
            else if (overlay != null && !overlay.SendBackButtonPressed())
                OverlayBack?.Invoke(overlay);
            else if (overlay == null && drawer != null)
                drawer.IsPresented = false;
            else if (overlay == null && Application.Current?.MainPage?.SendBackButtonPressed() != true)
                Write("(back: the app did not handle it; a phone would close the app)");
        }

        private object Target(string number)
        {
            if (!int.TryParse(number, out int n) || n < 1 || n > _targets.Count)
                throw new ArgumentException($"no element {number} on the screen");
            return Dialog == null ? _targets[n - 1] : throw new ArgumentException("an alert is open: answer it first");
        }

        /// <summary>
        /// Taps a tab, a list item or an element; an element that takes no taps passes the tap to
        /// its nearest parent that does, as a touch would.
        /// </summary>
        private void Tap(object target)
        {
            if (target is Tab tab)
            {
                tab.Tabs.CurrentPage = tab.Page;
                return;
            }
            if (target is Item row && TapItem(row))
                return;
            for (var element = (target as Item)?.Owner ?? target as Element; element != null && !(element is Page); element = element.Parent)
            {
                // What takes a tap itself gets it before the row that holds it.
                var hook = _taps.FirstOrDefault(t => t.Takes(element)).Tap;
                var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (hook == null && !(element is Button || element is Switch || element is CheckBox) && !(taps?.Count > 0))
                {
                    if (_items.TryGetValue(element, out var item) && TapItem(item))
                        return;
                    continue;
                }
                if (!((VisualElement)element).IsEnabled)
                    throw new ArgumentException("it is disabled");
                if (hook != null)
                    hook(element);
                else if (element is Button button)
                    button.SendClicked();
                else if (element is Switch toggle)
                    toggle.IsToggled = !toggle.IsToggled;
                else if (element is CheckBox check)
                    check.IsChecked = !check.IsChecked;
                else
                    taps.ForEach(t => t.SendTapped((View)element));
                return;
            }
            throw new ArgumentException("nothing there takes a tap");
        }

        /// <summary>Pulls down the refresh view or pull-to-refresh list holding the element, as a finger would.</summary>
        private static void Pull(object target)
        {
            var element = (target as Item)?.Owner ?? target as Element;
            while (element != null && !(element is RefreshView) && !(element is ListView list && list.IsPullToRefreshEnabled))
                element = element.Parent;
            if (!(element is VisualElement pulled) || !pulled.IsEnabled)
                throw new ArgumentException("nothing there refreshes");
            if (element is ListView listView)
                ((IListViewController)listView).SendRefreshing();
            else
                ((IElementController)element).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
        }

        /// <summary>Selects a list item as the control does when its row is touched.</summary>
        private static bool TapItem(Item item)
        {
            if (item.Owner is ListView list)
                list.NotifyRowTapped(item.Index, item.Cell);
            else if (item.Owner is SelectableItemsView items && items.SelectionMode != SelectionMode.None)
                items.SelectedItem = item.Value;
            else
                return false;
            return true;
        }

        /// <summary>A link in a web view's page touched: the app may cancel it, else the page goes there.</summary>
        private static void FollowLink(WebView web, string url)
        {
            var link = new UrlWebViewSource { Url = url };
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, link, url);
            web.SendNavigating(args);
            if (!args.Cancel)
                web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, link, url, WebNavigationResult.Success));
        }

        /// <summary>Types into an input as the keyboard would, between focus and unfocus; picks a date, item or position; follows a link.</summary>
        private void Type(object target, string text)
        {
            var element = target as VisualElement;
            var culture = CultureInfo.InvariantCulture;
            var values = ((element as CarouselView)?.ItemsSource ?? (element as Picker)?.Items)?.Cast<object>().Select(v => $"{v}").ToList();
            int index = values?.FindIndex(v => string.Equals(v, text, StringComparison.CurrentCultureIgnoreCase)) ?? 0;
            if (element is WebView web)
            {
                FollowLink(web, text);
                return;
            }
            if (!(element is InputView || element is DatePicker || element is Picker || element is Slider || element is CarouselView) || !element.IsEnabled)
                throw new ArgumentException("nothing there to type into");
            if (values != null && (index < 0 || element is CarouselView) && (!int.TryParse(text, out index) || --index < 0 || index >= values.Count))
                throw new ArgumentException(element is Picker ? "choose one of: " + string.Join(", ", values) : $"a position from 1 to {values.Count}");
            element.SetValue(VisualElement.IsFocusedPropertyKey, true);
            try
            {
                if (element is InputView input)
                    input.Text = text;
                else if (element is DatePicker date)
                    date.Date = DateTime.ParseExact(text, "dd.MM.yyyy", culture);
                else if (element is Picker picker)
                    picker.SelectedIndex = index;
                else if (element is Slider slider)
                    slider.Value = double.Parse(text, culture);
                else if (element is CarouselView carousel)
                    Move(carousel, index);
                ((ISearchBarController)(element as SearchBar))?.OnSearchButtonPressed();
            }
            catch (FormatException)
            {
                throw new ArgumentException(element is DatePicker ? "a date is typed as dd.MM.yyyy" : "not a number: " + text);
            }
            finally
            {
                element.SetValue(VisualElement.IsFocusedPropertyKey, false);
            }
        }
    }
}
