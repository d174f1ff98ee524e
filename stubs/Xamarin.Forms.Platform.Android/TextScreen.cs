// Stand-in for the Android platform renderer and device screen: the shown page as numbered text lines, and typed commands as touches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms.Internals;
using Context = Android.Content.Context;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>One numbered line of the screen.</summary>
    public sealed class ScreenLine
    {
        internal ScreenLine(int number, string kind, string text, object element, int depth)
        {
            Number = number; Kind = kind; Text = text; Element = element; Depth = depth;
        }

        public int Number { get; }
        /// <summary>title, menu, toolbar, label, entry, editor, search, button, switch, radio, picker, date, image, busy, web, text, map, list, header, row, tap.</summary>
        public string Kind { get; }
        public string Text { get; }
        /// <summary>The element the line stands for: a View, ToolbarItem, Cell (row/header) or FlyoutPage (menu).</summary>
        public object Element { get; }
        public int Depth { get; }
        internal ListView List;
        internal int Group, Index;

        public override string ToString() =>
            $"{Number,3}. {new string(' ', 2 * Depth)}{(Kind == "label" ? "" : Kind == "title" ? "== " : "[" + Kind + "] ")}{Text}{(Kind == "title" ? " ==" : "")}";
    }

    /// <summary>An open alert, action sheet or prompt, waiting for Answer.</summary>
    public sealed class ScreenDialog
    {
        internal Action<int, string> Answer;
        public string Kind { get; internal set; }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        /// <summary>Answer(1..Count) picks one of these.</summary>
        public IReadOnlyList<string> Buttons { get; internal set; }
        internal int CancelButton;

        public override string ToString()
        {
            var text = new StringBuilder($" !! [{Kind}] {Title}{(string.IsNullOrEmpty(Message) ? "" : ": " + Message)}");
            for (int i = 0; i < Buttons.Count; i++) text.Append($"\n !!   alert {i + 1}: {Buttons[i]}");
            return text.ToString();
        }
    }

    /// <summary>
    /// The device screen as text. LoadApplication makes one (Current). After main-thread work it
    /// refreshes itself: it sends Appearing/Disappearing to the pages that come and go, creates the
    /// exported renderers of the shown elements, makes the first rows of lists appear, and (with
    /// AutoPrint) prints the screen when its text changed. Every operation may be called from any
    /// thread: it runs on the main thread and then, when called from another thread, waits until
    /// the app is idle (Forms.WaitIdle). Line numbers refer to the last rendering.
    /// </summary>
    public sealed class TextScreen
    {
        const int VisibleRows = 10;
        static readonly string[] Help = { "tap N", "type N text", "enter N", "pick N [option]", "back", "menu", "refresh [N]", "scroll N", "link N url", "alert K [text]", "file path", "show", "quit" };

        /// <summary>Commands that the host adds (name → action on the rest of the line), e.g. the start program's "scan path".</summary>
        public static readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>();

        readonly FormsAppCompatActivity activity;
        readonly ConditionalWeakTable<VisualElement, object> renderers = new ConditionalWeakTable<VisualElement, object>();
        readonly ConditionalWeakTable<Cell, object> appearedCells = new ConditionalWeakTable<Cell, object>();
        readonly ConditionalWeakTable<ListView, Tuple<object, int>> listWindows = new ConditionalWeakTable<ListView, Tuple<object, int>>();
        readonly ConditionalWeakTable<View, Dictionary<object, View>> templated = new ConditionalWeakTable<View, Dictionary<object, View>>();
        readonly List<ScreenDialog> dialogs = new List<ScreenDialog>();
        readonly List<Action> appearing = new List<Action>();
        List<Page> shown = new List<Page>();
        List<Page> path = new List<Page>();
        List<ScreenLine> lines = new List<ScreenLine>(), building;
        // The lines last shown to the user or handed to a caller: line numbers given to Tap, Type etc. refer to these.
        List<ScreenLine> seen;
        string lastPrinted;

        internal TextScreen(FormsAppCompatActivity activity, Application application)
        {
            this.activity = activity;
            Application = application;
            RootView = new global::Android.Views.ViewGroup(activity);
            // A new start of the app (e.g. from a tapped notification) takes over the console of the screen before.
            if (Current != null) { Out = Current.Out; AutoPrint = Current.AutoPrint; }
            Current?.Detach();
            Current = this;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, a) => { if (!Mine(page)) a.SetResult(false); else Open(new ScreenDialog
            {
                Kind = "alert", Title = a.Title, Message = a.Message,
                Buttons = a.Accept != null ? new[] { a.Accept, a.Cancel } : new[] { a.Cancel },
                CancelButton = a.Accept != null ? 2 : 1,
                Answer = (k, _) => a.SetResult(a.Accept != null && k == 1),
            }); });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (page, a) =>
            {
                if (!Mine(page)) { a.SetResult(a.Cancel); return; }
                var buttons = new List<string>();
                if (a.Destruction != null) buttons.Add(a.Destruction);
                buttons.AddRange(a.Buttons.Where(b => b != null));
                if (a.Cancel != null) buttons.Add(a.Cancel);
                Open(new ScreenDialog
                {
                    Kind = "sheet", Title = a.Title, Buttons = buttons, CancelButton = a.Cancel != null ? buttons.Count : 0,
                    Answer = (k, _) => a.SetResult(k >= 1 && k <= buttons.Count ? buttons[k - 1] : a.Cancel),
                });
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, "Xamarin.SendPrompt", (page, a) => { if (!Mine(page)) a.SetResult(null); else Open(new ScreenDialog
            {
                Kind = "prompt", Title = a.Title, Message = a.Message, Buttons = new[] { a.Accept, a.Cancel }, CancelButton = 2,
                Answer = (k, text) => a.SetResult(k == 1 ? text ?? a.InitialValue ?? "" : null),
            }); });
            MainLoop.Idle += OnIdle;
        }

        /// <summary>The screen of the last LoadApplication.</summary>
        public static TextScreen Current { get; private set; }

        public Application Application { get; }
        /// <summary>The activity's content view: every renderer's view is added to it (and so attached to the window).</summary>
        public global::Android.Views.ViewGroup RootView { get; }
        public TextWriter Out { get; set; } = Console.Out;
        /// <summary>Print the screen whenever its text changes (the console sets it).</summary>
        public bool AutoPrint { get; set; }
        /// <summary>The page whose content is shown (leaf of navigation, modal and flyout pages).</summary>
        public Page CurrentPage => path.LastOrDefault();
        /// <summary>The lines of the last rendering.</summary>
        public IReadOnlyList<ScreenLine> Lines => lines;
        /// <summary>The open alert/action sheet/prompt, or null.</summary>
        public ScreenDialog Dialog => dialogs.FirstOrDefault();

        // As Android's popup manager does, a dialog is shown only for a page of this activity's application;
        // one asked for by a page of an application that an earlier start left behind is dismissed.
        bool Mine(Page page)
        {
            Element e = page;
            while (e != null && !(e is Application)) e = e.Parent;
            return e == null || e == Application;
        }

        void Detach()
        {
            MainLoop.Idle -= OnIdle;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, "Xamarin.SendPrompt");
        }

        void Open(ScreenDialog dialog)
        {
            dialogs.Add(dialog);
            MainLoop.WaitingForUser++;
        }

        // ---------- rendering ----------

        /// <summary>Refreshes and returns the screen text: numbered lines, then the open dialog.</summary>
        public string Render() => Forms.InvokeAndWait(() => { var text = RefreshNow(); seen = lines; return text; });

        /// <summary>Renders and returns the first line whose text contains the given text (ignoring case), or null.</summary>
        public ScreenLine Find(string text, string kind = null)
        {
            return Forms.InvokeAndWait(() =>
            {
                RefreshNow();
                seen = lines;
                return lines.FirstOrDefault(l => (kind == null || l.Kind == kind) && l.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            });
        }

        /// <summary>The renderer made for the element (from an ExportRenderer), or null.</summary>
        public IVisualElementRenderer RendererOf(VisualElement element) =>
            renderers.TryGetValue(element, out var r) ? r as IVisualElementRenderer : null;

        public void Print() => Write(Render());

        void Write(string text)
        {
            lock (Out) { Out.WriteLine(); Out.WriteLine(text); Out.Flush(); }
            lastPrinted = text;
            seen = lines;
        }

        void OnIdle()
        {
            string text = RefreshNow();
            if (AutoPrint && text != lastPrinted) Write(text);
        }

        string RefreshNow()
        {
            for (int i = 0; i < 10; i++)
            {
                var all = new List<Page>();
                var leaf = new List<Page>();
                Page root = Application.NavigationProxy.ModalStack.LastOrDefault() ?? Application.MainPage;
                if (root != null) Collect(root, all, leaf);
                path = leaf;
                if (all.SequenceEqual(shown)) break;
                var old = shown;
                shown = all;
                foreach (var page in Enumerable.Reverse(old).Where(p => !all.Contains(p))) page.SendDisappearing();
                foreach (var page in all.Where(p => !old.Contains(p))) page.IsPlatformEnabled = true;
                foreach (var page in all.Where(p => !old.Contains(p))) page.SendAppearing();
            }
            building = new List<ScreenLine>();
            appearing.Clear();
            Page visible = CurrentPage;
            if (visible == null) Add("title", "(no page)", null, 0);
            else
            {
                Add("title", (visible.Title ?? "") + (visible.IsBusy ? " (busy)" : ""), visible, 0);
                var flyout = path.OfType<FlyoutPage>().FirstOrDefault();
                if (flyout != null) Add("menu", flyout.IsPresented ? "close menu" : "open menu", flyout, 0);
                foreach (var item in path.SelectMany(p => p.ToolbarItems))
                    Add("toolbar", item.Text ?? Source(item.IconImageSource), item, 0);
                var titleView = NavigationPage.GetTitleView(visible);
                if (titleView != null) Walk(titleView, 0, false);
                Walk(visible, 0, false);
            }
            lines = building;
            // A line that still shows what it showed stands for the element behind it now (a list given new rows, a rebuilt page), as a touch on a device would.
            if (seen != null) seen = seen.Select(l => l.Number <= lines.Count && lines[l.Number - 1].ToString() == l.ToString() ? lines[l.Number - 1] : l).ToList();
            foreach (var action in appearing) MainLoop.Post(action);
            var text = new StringBuilder(string.Join("\n", lines));
            foreach (var dialog in dialogs.Take(1)) text.Append('\n').Append(dialog);
            return text.ToString();
        }

        static void Collect(Page page, List<Page> all, List<Page> leaf)
        {
            all.Add(page);
            leaf.Add(page);
            switch (page)
            {
                case NavigationPage navigation when navigation.CurrentPage != null:
                    Collect(navigation.CurrentPage, all, leaf);
                    break;
                case FlyoutPage flyout:
                    var flyoutPath = new List<Page>();
                    if (flyout.Flyout != null) Collect(flyout.Flyout, all, flyoutPath);
                    var detailPath = new List<Page>();
                    if (flyout.Detail != null) Collect(flyout.Detail, all, detailPath);
                    leaf.AddRange(flyout.IsPresented || flyout.Detail == null ? flyoutPath : detailPath);
                    break;
                case TabbedPage tabs when tabs.CurrentPage != null:
                    Collect(tabs.CurrentPage, all, leaf);
                    break;
            }
        }

        ScreenLine Add(string kind, string text, object element, int depth)
        {
            var line = new ScreenLine(building.Count + 1, kind, Flat(text), element, depth);
            building.Add(line);
            return line;
        }

        static string Flat(string text) => (text ?? "").Replace("\r", "").Replace("\n", " / ").Trim();

        static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string Field(string placeholder, string text) => $"{placeholder}: {(string.IsNullOrEmpty(text) ? "(empty)" : text)}";

        static string Source(ImageSource source) => source switch
        {
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            FontImageSource f => f.Glyph,
            null => "(none)",
            _ => "(" + source.GetType().Name + ")",
        };

        // Renderers are made for hidden elements too (as Android makes views that are gone); only shown ones get lines.
        void Walk(Element e, int depth, bool inRow)
        {
            if (e is VisualElement ve)
            {
                EnsureRenderer(ve);
                if (!ve.IsVisible)
                {
                    if (!(e is ListView)) foreach (var child in e.LogicalChildren) Hidden(child);
                    return;
                }
            }
            bool tap = Tappable(e);
            switch (e)
            {
                case Label label:
                    var text = LabelRenderer.TextOf(label);
                    if (tap) Add("tap", text, label, depth);
                    else if (!inRow && !string.IsNullOrWhiteSpace(text)) Add("label", text, label, depth);
                    return;
                case Entry entry: Add("entry", Field(entry.Placeholder, entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text), entry, depth); return;
                case Editor editor: Add("editor", Field(editor.Placeholder, editor.Text), editor, depth); return;
                case SearchBar search: Add("search", Field(search.Placeholder, search.Text), search, depth); return;
                case Button button: Add("button", button.Text + (button.IsEnabled ? "" : " (disabled)"), button, depth); return;
                case ImageButton button: Add("button", Source(button.Source), button, depth); return;
                case Switch toggle: Add("switch", toggle.IsToggled ? "on" : "off", toggle, depth); return;
                case Picker picker:
                    var items = picker.Items;
                    var options = string.Join("  ", items.Select((item, i) => $"{i + 1}) {item}"));
                    Add("picker", $"{picker.Title}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : "(none)")}   options: {options}", picker, depth);
                    return;
                case DatePicker date: Add("date", date.Date.ToString(date.Format), date, depth); return;
                case Image image:
                    if (tap) Add("tap", "image " + Source(image.Source), image, depth);
                    else if (!inRow) Add("image", Source(image.Source), image, depth);
                    return;
                case ActivityIndicator busy: if (busy.IsRunning) Add("busy", "loading", busy, depth); return;
                case WebView web: AddWeb(web, depth); return;
                case ListView list: WalkList(list, depth); return;
                case Maps.Map map: AddMap(map, depth); return;
            }
            if (NativeCheck(e) is global::Android.Widget.CompoundButton check)
            {
                Add("radio", $"({(check.Checked ? "x" : " ")}) {check.Text}", e, depth); // a project view drawn as a native radio button/check box
                return;
            }
            if (tap)
            {
                Add("tap", Summary(e), e, depth);
                if (!Children(e).Any(Interactive))
                {
                    foreach (var child in Children(e).ToList()) Hidden(child);
                    return;
                }
            }
            foreach (var child in Children(e).ToList()) Walk(child, depth, inRow); // a renderer made on the way may change the children
        }

        // The native control of an exported renderer (ViewRenderer.Control), when it is a check box or radio button.
        object NativeCheck(Element e) =>
            e is VisualElement ve && RendererOf(ve) is object r ? r.GetType().GetProperty("Control")?.GetValue(r) as global::Android.Widget.CompoundButton : null;

        // Makes the renderers of a subtree that has no lines of its own.
        void Hidden(Element e)
        {
            if (e is VisualElement ve) EnsureRenderer(ve);
            if (!(e is ListView)) foreach (var child in e.LogicalChildren) Hidden(child);
        }

        IEnumerable<Element> Children(Element e)
        {
            var children = e.LogicalChildren;
            if (children.Count > 0 || !(e is View view) || e is ListView) return children;
            var type = e.GetType();
            if (!(type.GetProperty("ItemsSource")?.GetValue(e) is IEnumerable source) || !(type.GetProperty("ItemTemplate")?.GetValue(e) is DataTemplate template))
                return children;
            // Item views of an items control (carousel, collection view) are made from its template, once per item.
            var made = templated.GetOrCreateValue(view);
            var result = new List<Element>();
            foreach (var item in source)
            {
                if (item == null) continue;
                if (!made.TryGetValue(item, out var itemView))
                {
                    var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, e) : template;
                    var content = chosen.CreateContent();
                    itemView = content as View ?? (content as ViewCell)?.View;
                    if (itemView == null) continue;
                    itemView.BindingContext = item;
                    itemView.Parent = e;
                    made[item] = itemView;
                }
                result.Add(itemView);
            }
            return result;
        }

        bool Interactive(Element e) =>
            (!(e is VisualElement ve) || ve.IsVisible) &&
            (e is Button || e is ImageButton || e is InputView || e is Switch || e is Picker || e is DatePicker || e is ListView || e is WebView || Tappable(e) || Children(e).Any(Interactive));

        string Summary(Element e)
        {
            var texts = new List<string>();
            void Gather(Element x)
            {
                if (x is VisualElement v && !v.IsVisible) return;
                if (x is Label label) texts.Add(Flat(LabelRenderer.TextOf(label)));
                else if (x is Button button) texts.Add(Flat(button.Text));
                foreach (var child in Children(x)) Gather(child);
            }
            Gather(e);
            var text = string.Join(" | ", texts.Where(t => t.Length > 0));
            if (text.Length == 0) text = e.Descendants().OfType<Image>().Select(i => "image " + Source(i.Source)).FirstOrDefault() ?? e.GetType().Name;
            return text;
        }

        void WalkList(ListView list, int depth)
        {
            var controller = (IListViewController)list;
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var line = Add("list", $"{(list.IsRefreshing ? "refreshing" : "")}{(list.IsPullToRefreshEnabled ? " (pull to refresh)" : "")}", list, depth);
            if (controller.HeaderElement != null) Walk(controller.HeaderElement, depth + 1, false);
            var window = listWindows.TryGetValue(list, out var w) && w.Item1 == list.ItemsSource ? w : Tuple.Create((object)list.ItemsSource, VisibleRows);
            listWindows.AddOrUpdate(list, window);
            int position = 0, rows = 0;
            void Row(Cell cell, string kind, int group, int index)
            {
                if (cell == null) return;
                var row = Add(kind, CellText(cell), cell, depth + 1);
                row.List = list; row.Group = group; row.Index = index;
                if (cell is ViewCell viewCell && viewCell.View != null) Walk(viewCell.View, depth + 2, true);
                if (position++ < window.Item2 && !appearedCells.TryGetValue(cell, out _))
                {
                    appearedCells.Add(cell, null);
                    appearing.Add(cell.SendAppearing); // also raises the list's ItemAppearing
                }
                if (kind == "row") rows++;
            }
            if (list.IsGroupingEnabled)
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    Row(group.HeaderContent, "header", g, -1);
                    for (int i = 0; i < group.Count(); i++) Row(group.ElementAt(i), "row", g, i);
                }
            else
                for (int i = 0; i < items.Count; i++) Row(items[i], "row", 0, i);
            if (controller.FooterElement != null) Walk(controller.FooterElement, depth + 1, false);
            building[line.Number - 1] = new ScreenLine(line.Number, "list", $"{rows} rows {line.Text}".Trim(), list, depth);
        }

        string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell text: return string.Join(" | ", new[] { text.Text, text.Detail }.Where(t => !string.IsNullOrEmpty(t)));
                case ViewCell view when view.View != null:
                    var texts = new List<string>();
                    void Gather(Element x)
                    {
                        if (x is VisualElement v && !v.IsVisible) return;
                        if (x is Label label && !string.IsNullOrWhiteSpace(LabelRenderer.TextOf(label))) texts.Add(Flat(LabelRenderer.TextOf(label)));
                        foreach (var child in Children(x)) Gather(child);
                    }
                    Gather(view.View);
                    return string.Join(" | ", texts);
                default: return cell.BindingContext?.ToString() ?? "";
            }
        }

        void AddWeb(WebView web, int depth)
        {
            var native = (RendererOf(web) as WebViewRenderer)?.Control;
            string url = native?.Url ?? (web.Source as UrlWebViewSource)?.Url ?? (web.Source is HtmlWebViewSource ? "(html)" : "");
            Add("web", url, web, depth);
            string content = native?.Text ?? (web.Source as HtmlWebViewSource)?.Html;
            foreach (var text in (content ?? "").Split('\n').Select(Flat).Where(t => t.Length > 0).Take(8))
                Add("text", text, web, depth + 1);
        }

        // The map as the native one would draw it: the centre of the region shown and the pins.
        void AddMap(Maps.Map map, int depth)
        {
            string At(Maps.Position p) => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000}, {1:0.0000}", p.Latitude, p.Longitude);
            Add("map", $"centre {At(map.VisibleRegion.Center)}, radius {map.VisibleRegion.Radius.Meters:0} m"
                + string.Concat(map.Pins.Select(pin => $" | pin {pin.Label}: {pin.Address} at {At(pin.Position)}")), map, depth);
        }

        void EnsureRenderer(VisualElement element)
        {
            if (renderers.TryGetValue(element, out _)) return;
            object renderer = null;
            try
            {
                var type = Registrar.Registered.GetHandlerTypeForObject(element);
                if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
                {
                    var withContext = type.GetConstructor(new[] { typeof(Context) });
                    renderer = withContext != null ? withContext.Invoke(new object[] { activity }) : Activator.CreateInstance(type);
                    renderers.Add(element, renderer);
                    ((IVisualElementRenderer)renderer).SetElement(element);
                    RootView.AddView(((IVisualElementRenderer)renderer).View);
                    return;
                }
            }
            catch (Exception ex)
            {
                MainLoop.Report(ex is System.Reflection.TargetInvocationException tie && tie.InnerException != null ? tie.InnerException : ex);
            }
            renderers.AddOrUpdate(element, renderer);
        }

        // ---------- operations ----------

        void Do(Action action)
        {
            Forms.InvokeAndWait(action);
            if (!Forms.IsMainThread) Forms.WaitIdle();
        }

        ScreenLine Line(int number)
        {
            var current = seen ?? lines;
            if (number < 1 || number > current.Count) throw new ArgumentException($"There is no line {number}.");
            return current[number - 1];
        }

        /// <summary>Taps line N: button, toolbar item, tappable view, list row, switch (toggles), radio (checks) or the menu line.</summary>
        public void Tap(int number) => Do(() => TapLine(Line(number)));

        /// <summary>Taps an element: Button, ImageButton, ToolbarItem/MenuItem, Cell (row tap), Switch, or a view with a TapGestureRecognizer.</summary>
        public void Tap(Element element) => Do(() => TapElement(element));

        void TapLine(ScreenLine line)
        {
            if (line.Kind == "header") return;
            if (line.List != null && line.Kind == "row") TapRow(line.List, (Cell)line.Element, line.Group, line.Index);
            else if (line.Kind == "menu") ToggleMenu();
            else if (line.Element is Element element) TapElement(element);
        }

        void TapElement(Element element)
        {
            switch (element)
            {
                case Button button: if (button.IsEnabled) button.SendClicked(); return;
                case ImageButton button: if (button.IsEnabled) button.SendClicked(); return;
                case MenuItem item: if (item.IsEnabled) ((IMenuItemController)item).Activate(); return;
                case Switch toggle: toggle.IsToggled = !toggle.IsToggled; return;
                case FlyoutPage _: ToggleMenu(); return;
                case Cell cell when cell.Parent is ListView list:
                    var position = ((ITemplatedItemsView<Cell>)list).TemplatedItems.GetGroupAndIndexOfItem(cell.BindingContext);
                    TapRow(list, cell, list.IsGroupingEnabled ? position.Item1 : 0, position.Item2);
                    return;
                case View view when NativeCheck(view) is global::Android.Widget.CompoundButton check:
                    check.Checked = check is global::Android.Widget.RadioButton || !check.Checked; // a radio button only checks
                    return;
                case View view when Tappable(view):
                    foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) recognizer.SendTapped(view);
                    return;
            }
            throw new ArgumentException($"{element?.GetType().Name} cannot be tapped.");
        }

        static void TapRow(ListView list, Cell cell, int group, int index)
        {
            if (list.IsEnabled) ((IListViewController)list).NotifyRowTapped(group, index, cell);
        }

        /// <summary>Types text into line N: Entry, Editor, SearchBar (Text), DatePicker (a date), Picker (an item's text), Switch (on/off).</summary>
        public void Type(int number, string text) => Do(() => TypeInto((Element)Line(number).Element, text));

        public void Type(Element element, string text) => Do(() => TypeInto(element, text));

        static void TypeInto(Element element, string text)
        {
            switch (element)
            {
                case InputView input: input.Text = text; return;
                case DatePicker date: date.Date = DateTime.Parse(text); return;
                case Picker picker: picker.SelectedIndex = picker.Items.IndexOf(text); return;
                case Switch toggle: toggle.IsToggled = text.Trim() == "on"; return;
            }
            throw new ArgumentException($"{element?.GetType().Name} takes no text.");
        }

        /// <summary>Presses the keyboard's enter key in line N (Entry/Editor Completed, SearchBar search).</summary>
        public void Enter(int number) => Do(() => EnterIn((Element)Line(number).Element));

        public void Enter(Element element) => Do(() => EnterIn(element));

        static void EnterIn(Element element)
        {
            switch (element)
            {
                case Entry entry: entry.SendCompleted(); return;
                case Editor editor: editor.SendCompleted(); return;
                case SearchBar search: search.OnSearchButtonPressed(); return;
            }
            throw new ArgumentException($"{element?.GetType().Name} has no enter key.");
        }

        /// <summary>Picks line N: a list row (ItemTapped/ItemSelected), or option K (1-based, as printed) of a Picker.</summary>
        public void Pick(int number, int option = 0) => Do(() =>
        {
            var line = Line(number);
            if (line.Element is Picker picker)
            {
                if (option < 1 || option > picker.Items.Count) throw new ArgumentException($"The picker has no option {option}.");
                picker.SelectedIndex = option - 1;
            }
            else if (line.Kind == "row") TapLine(line);
            else throw new ArgumentException($"Line {number} is not a row or a picker.");
        });

        /// <summary>Selects option K (1-based) of a Picker.</summary>
        public void Pick(Picker picker, int option) => Do(() => picker.SelectedIndex = option - 1);

        /// <summary>The hardware back key: closes the dialog or menu, else the page handles it or the modal/navigation page pops. False when the app would leave.</summary>
        public bool Back()
        {
            bool handled = false;
            Do(() => handled = BackNow());
            return handled;
        }

        bool BackNow()
        {
            if (dialogs.Count > 0)
            {
                AnswerNow(dialogs[0].CancelButton, null);
                return true;
            }
            var flyout = path.OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
            if (flyout != null)
            {
                flyout.IsPresented = false;
                return true;
            }
            var modals = Application.NavigationProxy.ModalStack;
            Page root = modals.LastOrDefault() ?? Application.MainPage;
            if (root == null) return false;
            if (root.SendBackButtonPressed()) return true;
            if (modals.Count > 0)
            {
                Application.NavigationProxy.PopModalAsync();
                return true;
            }
            lock (Out) Out.WriteLine("[back] the app leaves the screen");
            return false;
        }

        /// <summary>Opens or closes the flyout (master) menu.</summary>
        public void Menu() => Do(ToggleMenu);

        void ToggleMenu()
        {
            var flyout = shown.OfType<FlyoutPage>().FirstOrDefault() ?? throw new InvalidOperationException("This screen has no menu.");
            flyout.IsPresented = !flyout.IsPresented;
        }

        /// <summary>Pull-to-refresh on the ListView or RefreshView of line N (0: the first one on the screen).</summary>
        public void Refresh(int number = 0) => Do(() =>
        {
            var target = number > 0 ? Line(number).Element as Element : null;
            while (target != null && !(target is ListView) && !(target is RefreshView)) target = target.Parent;
            target ??= lines.Select(l => l.Element).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled)
                ?? (Element)CurrentPage?.Descendants().OfType<RefreshView>().FirstOrDefault(r => r.IsVisible);
            switch (target)
            {
                case ListView list when list.IsPullToRefreshEnabled: ((IListViewController)list).SendRefreshing(); return;
                case RefreshView refresh: refresh.IsRefreshing = true; return;
            }
            throw new ArgumentException("Nothing here can be refreshed.");
        });

        /// <summary>Scrolls the ListView of line N (or of its row) to its end: every row down to the last appears (ItemAppearing).</summary>
        public void Scroll(int number) => Do(() =>
        {
            var line = Line(number);
            var list = line.List ?? line.Element as ListView ?? throw new ArgumentException($"Line {number} is not a list.");
            listWindows.AddOrUpdate(list, Tuple.Create((object)list.ItemsSource, int.MaxValue));
            RefreshNow();
            listWindows.AddOrUpdate(list, Tuple.Create((object)list.ItemsSource, lines.Count(l => l.List == list)));
        });

        /// <summary>Follows a link in the web view of line N, as a touch on it would.</summary>
        public void Link(int number, string url) => Do(() =>
        {
            var web = Line(number).Element as WebView ?? throw new ArgumentException($"Line {number} is not a web view.");
            var native = (RendererOf(web) as WebViewRenderer)?.Control;
            if (native != null) native.Navigate(url);
            else web.Source = url;
        });

        /// <summary>Answers the open dialog with button K (1-based, as printed; 0 dismisses it); a prompt takes the typed text.</summary>
        public void Answer(int button, string text = null) => Do(() => AnswerNow(button, text));

        void AnswerNow(int button, string text)
        {
            if (dialogs.Count == 0) throw new InvalidOperationException("No alert is open.");
            var dialog = dialogs[0];
            if (button < 0 || button > dialog.Buttons.Count) throw new ArgumentException($"The alert has no button {button}.");
            dialogs.RemoveAt(0);
            MainLoop.WaitingForUser--;
            dialog.Answer(button, text);
        }

        // ---------- console ----------

        /// <summary>Runs one typed command (see Help); prints errors to Out. False after quit.</summary>
        public bool Execute(string command)
        {
            var words = (command ?? "").Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            int N(int i) => words.Length > i && int.TryParse(words[i], out var n) ? n : throw new ArgumentException("A number is missing.");
            string Rest(int i) => words.Length > i ? words[i] : "";
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "tap": Tap(N(1)); break;
                    case "type": Type(N(1), Rest(2)); break;
                    case "enter": Enter(N(1)); break;
                    case "pick": Pick(N(1), words.Length > 2 ? N(2) : 0); break;
                    case "back": Back(); break;
                    case "menu": Menu(); break;
                    case "refresh": Refresh(words.Length > 1 ? N(1) : 0); break;
                    case "scroll": Scroll(N(1)); break;
                    case "link": Link(N(1), Rest(2)); break;
                    case "alert": Answer(N(1), words.Length > 2 ? words[2] : null); break;
                    case "file": Do(() => global::Android.App.Activity.AnswerActivityResult(command.Trim().Substring(4).Trim())); break;
                    case "show": Print(); break;
                    case "quit": Forms.Quit(); return false;
                    default:
                        if (Commands.TryGetValue(words[0].ToLowerInvariant(), out var extra)) Do(() => extra(command.Trim().Substring(words[0].Length).Trim()));
                        else lock (Out) Out.WriteLine("commands: " + string.Join(", ", Help.Concat(Commands.Keys.Select(k => k + " ...")))); break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is FormatException)
            {
                lock (Out) Out.WriteLine("! " + e.Message);
            }
            return !Forms.QuitRequested;
        }

        /// <summary>The console: prints the screen, then reads commands until quit or end of input.</summary>
        public void RunConsole(TextReader input = null, TextWriter output = null)
        {
            if (output != null) Out = output;
            input ??= Console.In;
            Forms.WaitIdle();
            AutoPrint = true;
            Print();
            string command;
            while (!Forms.QuitRequested && (command = input.ReadLine()) != null)
                if (!Current.Execute(command)) break;
        }
    }
}
