// Stand-in for the phone: drives the app as a person does. It reads the page on top (pending dialogs, title,
// toolbar items, then the visible elements in tree order, numbering those a person can act on) and carries out
// typed commands on the UI thread. The console program (Program.cs) and the tests both use this one class.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Networking;
using ZXing.Net.Maui.Controls;

namespace Phone;

/// <summary>A command the phone cannot carry out: no such element, a dialog waits for an answer, ...</summary>
public class PhoneCommandException : Exception
{
    public PhoneCommandException(string message) : base(message) { }
}

/// <summary>One line of the screen: an element, its indent, its number (0 when a person cannot act on it).</summary>
public sealed record ScreenLine(Element Element, int Depth, int Number, string Text);

/// <summary>
/// Drives the app from outside its UI thread: every read of the element tree and every action goes
/// through OnUi, so the app's objects are only touched on the UI thread. Commands that fail by the
/// driver's own rules raise PhoneCommandException; failures inside the app end up as news lines.
/// </summary>
public sealed class PhoneDriver : IDisposable
{
    public const string Help = """
        commands (N: the number shown in [N], or the element's text, e.g. Login; quote text that is a number: "3"):
          tap N            tap a button, toolbar item, list row or tappable view (an entry or picker: focus it)
          type N text      type text into an entry, search bar or editor (replaces its text)
          enter N          press the return key in an entry / search key in a search bar
          pick N item      choose an item of a picker (its text or number), a date (yyyy-MM-dd) or a time (hh:mm)
          toggle N         flip a switch
          swipe N k        swipe a row open and take its action k (number or text)
          scan text        the camera view shown reads a barcode (no camera: the scanner types into the focused entry)
          answer text      answer the dialog shown (its button)
          back             the phone's back button (cancels a dialog)
          offline, online  lose or regain the network
          (empty line)     show the screen again
          help, quit

        """;

    /// <summary>
    /// One word of a command: a double-quoted run with its quotes kept, or a run of non-blank
    /// characters. For example, type "3" hello splits into type, "3" and hello.
    /// </summary>
    static readonly Regex Words = new("\"[^\"]*\"|\\S+");
    /// <summary>
    /// Filled by the host's notice and error events, which need not run on the caller's thread, and
    /// emptied by TakeNews, so every access locks it.
    /// </summary>
    readonly List<string> news = new();

    /// <summary>How long a command may wait for the app to settle (and for its UI thread to answer).</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
    public Application App { get; private set; }
    public IReadOnlyList<PhoneDialog> Dialogs => PhoneHost.PendingDialogs;
    /// <summary>
    /// Only the oldest pending dialog can be answered or cancelled; the others wait behind it.
    /// </summary>
    public PhoneDialog Dialog => Dialogs.FirstOrDefault();

    /// <summary>Starts the app as the phone does: its data folder, the UI thread, MauiProgram, the App's start.</summary>
    public void Start(string dataDir)
    {
        // The data folder must exist and be set before the app starts, because the app reads it
        // through FileSystem.AppDataDirectory.
        Directory.CreateDirectory(dataDir);
        PhoneHost.AppDataDirectory = Path.GetFullPath(dataDir);
        // The handlers are subscribed before the UI thread and the app start, so notices and
        // errors raised during startup already reach the news.
        PhoneHost.Noticed += OnNotice;
        PhoneHost.UnhandledException += OnError;
        PhoneHost.StartUiThread();
        WeakReferenceMessenger.Default.Reset(); // a new app: none of the recipients of an app the phone ran before
        // The app is built and started on the UI thread, as every other touch of its elements is.
        App = OnUi(() => PhoneHost.StartApp(Core.MauiProgram.CreateMauiApp()));
        Settle();
    }

    public void Dispose()
    {
        // Waits at most Timeout for the app to stop and goes on either way.
        if (App != null) PhoneHost.StopApp(App).Wait(Timeout); // the app closes: it stops listening to the network
        PhoneHost.Noticed -= OnNotice;
        PhoneHost.UnhandledException -= OnError;
        // Pending dialogs are cancelled so that code awaiting their answer is released.
        foreach (var dialog in Dialogs) dialog.Answer(dialog.Cancel);
    }

    void OnNotice(string kind, string text) { lock (news) news.Add($"** {kind}: {text}"); }

    void OnError(Exception ex)
    {
        lock (news) news.Add($"!! app error: {ex.GetType().Name}: {ex.Message}");
    }

    /// <summary>The notices (email, snackbar...) and app errors that came since the last call, one per line.</summary>
    public string TakeNews()
    {
        lock (news)
        {
            // Each entry ends with a line break. With no news the result is an empty string, so
            // Render then starts directly with the screen.
            var text = string.Concat(news.Select(n => n + Environment.NewLine));
            news.Clear();
            return text;
        }
    }

    /// <summary>The news, then the screen: pending dialogs, the page title, then its lines.</summary>
    public string Render() => TakeNews() + OnUi(Screen);

    /// <summary>The lines of the page on top, as Render numbers them.</summary>
    public IReadOnlyList<ScreenLine> Lines() => OnUi(ReadLines);

    /// <summary>Carries out a command (see Help), waits until the app is idle, and returns the new screen.</summary>
    public string Do(string command)
    {
        // The verb is the first word in lower case. Blank or null input gives an empty verb, which
        // only shows the screen again.
        var verb = Words.Match(command ?? "").Value.ToLowerInvariant();
        // The trimmed command starts with the verb's text, so cutting off its length leaves the
        // arguments. For example, "tap 2 " gives verb tap and rest 2.
        var rest = (command ?? "").Trim()[verb.Length..].Trim();
        switch (verb)
        {
            case "": break;
            case "help": return Help;
            case "quit": return "";
            case "offline": Connectivity.SetNetworkAccess(NetworkAccess.None); break;
            case "online": Connectivity.SetNetworkAccess(NetworkAccess.Internet); break;
            case "answer": Answer(rest); break;
            default:
                // A waiting dialog blocks the screen: only answer, back, network changes, help,
                // quit and an empty line go through.
                if (verb != "back" && Dialog is { } dialog) throw new PhoneCommandException($"a dialog waits: answer {string.Join(" | ", Choices(dialog))}");
                // An exception from the app's own handlers is recorded as news rather than thrown,
                // so the caller still gets the new screen. The driver's own PhoneCommandException
                // reaches the caller.
                try { OnUi(() => Act(verb, rest)); }
                catch (Exception ex) when (ex is not PhoneCommandException) { OnError(ex); }
                break;
        }
        // The screen is read only after the app has settled, so it shows the effect of the command
        // and not a half-loaded page.
        Settle();
        return Render();
    }

    /// <summary>Answers the dialog shown with one of its buttons (case-insensitive, or the start of one).</summary>
    public void Answer(string text)
    {
        var dialog = Dialog ?? throw new PhoneCommandException("no dialog is shown");
        var choices = Choices(dialog);
        // An exact match, ignoring case, wins over a prefix. For example, with choices OK |
        // Cancel, "c" picks Cancel. An empty text is kept out of the prefix test because every
        // string starts with the empty string.
        var choice = choices.FirstOrDefault(c => string.Equals(c, text, StringComparison.OrdinalIgnoreCase))
            ?? choices.FirstOrDefault(c => text != "" && c.StartsWith(text, StringComparison.OrdinalIgnoreCase))
            ?? throw new PhoneCommandException($"answer one of: {string.Join(" | ", choices)}");
        dialog.Answer(choice);
    }

    /// <summary>Waits (up to Timeout) until the screen shows the text; returns the screen.</summary>
    public string WaitFor(string text)
    {
        // Polls every 50 ms. News is kept until the text shows, and is then returned together with
        // that screen. On timeout the exception carries the last screen read.
        var until = DateTime.UtcNow + Timeout;
        while (true)
        {
            var screen = OnUi(Screen);
            if (screen.Contains(text, StringComparison.OrdinalIgnoreCase)) return TakeNews() + screen;
            if (DateTime.UtcNow > until) throw new TimeoutException($"'{text}' did not show in {Timeout}:{Environment.NewLine}{screen}");
            Thread.Sleep(50);
        }
    }

    /// <summary>Waits until the UI thread is idle (or a dialog waits) and no busy indicator runs on the page.</summary>
    public void Settle()
    {
        var until = DateTime.UtcNow + Timeout;
        // WaitIdle runs first so the page is read after the queued UI work has run. The loop ends
        // when the UI thread stays busy past Timeout, when a dialog waits (a busy indicator behind
        // it cannot finish until it is answered), at the deadline, or when no running
        // ActivityIndicator is left.
        while (PhoneHost.WaitIdle(Timeout) && Dialogs.Count == 0 && DateTime.UtcNow < until
               && OnUi(() => ReadLines().Any(l => l.Element is ActivityIndicator { IsRunning: true })))
            Thread.Sleep(50);
    }

    T OnUi<T>(Func<T> func)
    {
        var task = PhoneHost.InvokeAsync(func);
        // A faulted task throws AggregateException from Wait. That exception is swallowed so that
        // GetResult below rethrows the app's original exception unwrapped. A task still running
        // after Timeout becomes a PhoneCommandException instead.
        try { if (!task.Wait(Timeout)) throw new PhoneCommandException("the app does not answer (its UI thread is busy)"); }
        catch (AggregateException) { }
        return task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// A navigation task that is not awaited would otherwise fail unseen. Its fault is re-thrown
    /// inside an action posted to the UI thread.
    /// </summary>
    static void Fire(Task task) => task.ContinueWith(t => PhoneHost.Post(() => throw t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);

    // ---- commands (on the UI thread) ----
    object Act(string verb, string rest)
    {
        // The lines are read once before acting, so numbers mean what the last rendered screen
        // showed, as long as the page has not changed since.
        var lines = ReadLines();
        switch (verb)
        {
            case "back": Back(); break;
            case "tap": Tap(Resolve(lines, rest)); break;
            case "toggle":
                var toggle = Resolve(lines, rest) as Switch ?? throw new PhoneCommandException("only a switch can be toggled");
                toggle.IsToggled = !toggle.IsToggled;
                break;
            case "type":
                // Typing needs no argument: "type 2" alone clears the input. Focus comes first, as
                // when a person types.
                var (input, text) = ResolveWithArgument(lines, rest, false);
                if (input is not InputView view) throw new PhoneCommandException($"cannot type into: {Describe(input)}");
                view.Focus();
                view.Text = text;
                break;
            case "enter":
                var entry = Resolve(lines, rest);
                // The return key raises Completed on an Entry and the search event on a SearchBar.
                // Other elements have no return key.
                if (entry is Entry e) e.SendCompleted();
                else if (entry is SearchBar s) s.OnSearchButtonPressed();
                else throw new PhoneCommandException($"no return key on: {Describe(entry)}");
                break;
            case "pick": Pick(ResolveWithArgument(lines, rest, true)); break;
            case "swipe": Swipe(ResolveWithArgument(lines, rest, true)); break;
            case "scan": Scan(lines, rest); break;
            default: throw new PhoneCommandException($"unknown command '{verb}' (help lists them)");
        }
        return null;
    }

    static void Back()
    {
        // An open dialog takes the back button first and is cancelled.
        if (PhoneHost.PendingDialogs.FirstOrDefault() is { } dialog) { dialog.Answer(dialog.Cancel); return; }
        var page = PhoneHost.CurrentPage;
        if (page == null) return;
        var modals = page.Navigation.ModalStack;
        // The top modal page may handle the back press itself. Only when it does not (false) is it
        // popped. Without modals the press goes to the main page, and its result is ignored.
        if (modals.Count > 0) { if (!modals[^1].SendBackButtonPressed()) Fire(page.Navigation.PopModalAsync()); }
        else Application.Current?.MainPage?.SendBackButtonPressed();
    }

    static void Tap(Element element)
    {
        switch (element)
        {
            // Pressed, Released and Clicked are raised in the order a finger causes them, so
            // handlers of any of the three run.
            case Button button: button.SendPressed(); button.SendReleased(); button.SendClicked(); break;
            case MenuItem item: item.SendClicked(); break;
            case Switch toggle: toggle.IsToggled = !toggle.IsToggled; break;
            // Case order matters: a Button or an input with tap gestures is handled by the earlier
            // case. The recognizers are copied first, so a handler that changes the collection
            // does not break the loop.
            case View view when Taps(view).Any(): foreach (var tap in Taps(view).ToList()) tap.SendTapped(view); break;
            case InputView or Picker or DatePicker or TimePicker: ((VisualElement)element).Focus(); break;
            // A list row is tapped through its list with the row's bound item.
            case { Parent: ItemsView list } when IsRow(element): list.Tap(element.BindingContext); break;
            default: throw new PhoneCommandException($"nothing to tap on: {Describe(element)}");
        }
    }

    static void Pick((Element Element, string Value) target)
    {
        var (element, value) = target;
        var view = element as View;
        switch (element)
        {
            case Picker picker:
                // Items are matched in three steps: exact text, then text containing the value,
                // then a 1-based number. For example, with items Red | Green, "2" gives index 1
                // (Green), unless an item's text contains "2".
                int index = picker.Items.ToList().FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase));
                if (index < 0) index = picker.Items.ToList().FindIndex(i => i.Contains(value, StringComparison.OrdinalIgnoreCase));
                if (index < 0 && int.TryParse(value, out int number) && number >= 1 && number <= picker.Items.Count) index = number - 1;
                if (index < 0) throw new PhoneCommandException($"no item '{value}' in: {string.Join(" | ", picker.Items)}");
                // Focus and Unfocus surround the change, as a person opens and closes the picker,
                // so focus handlers run too.
                view.Focus(); picker.SelectedIndex = index; view.Unfocus();
                break;
            case DatePicker date:
                // The value is parsed with the invariant culture, e.g. 2024-05-01. A value that
                // cannot be parsed throws a FormatException, which Do reports as an app error
                // rather than as a command error.
                view.Focus(); date.Date = DateTime.Parse(value, CultureInfo.InvariantCulture); view.Unfocus();
                break;
            case TimePicker time:
                // Parsed invariantly as hours and minutes, e.g. 08:30.
                view.Focus(); time.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture); view.Unfocus();
                break;
            default: throw new PhoneCommandException($"nothing to pick in: {Describe(element)}");
        }
    }

    static void Swipe((Element Element, string Action) target)
    {
        var swipe = target.Element as SwipeView ?? throw new PhoneCommandException($"cannot swipe: {Describe(target.Element)}");
        var items = swipe.LeftItems?.ToList() ?? new List<SwipeItemView>();
        // A number 1..count picks the action at that position, matching the "k text" list Describe
        // shows. Any other value picks the first action whose label texts contain it.
        var item = int.TryParse(target.Action, out int k) && k >= 1 && k <= items.Count ? items[k - 1]
            : items.FirstOrDefault(i => Texts(i).Contains(target.Action, StringComparison.OrdinalIgnoreCase))
            ?? throw new PhoneCommandException($"no swipe action '{target.Action}': {Describe(swipe)}");
        // The swipe is opened before its item is invoked, as a finger would do.
        swipe.Open(OpenSwipeItem.LeftItems);
        item.SendInvoked();
    }

    static void Scan(IReadOnlyList<ScreenLine> lines, string text)
    {
        // A camera view on the page takes the scan. Without one, the focused Entry gets the text
        // and Completed, as from a scanner that types.
        if (lines.Select(l => l.Element).OfType<CameraBarcodeReaderView>().FirstOrDefault() is { } camera) { camera.Scan(text); return; }
        var focused = lines.Select(l => l.Element).OfType<Entry>().FirstOrDefault(e => e.IsFocused)
            ?? throw new PhoneCommandException("no camera view is shown and no entry has focus");
        focused.Text = text;
        focused.SendCompleted();
    }

    // ---- finding elements ----
    static Element Resolve(IReadOnlyList<ScreenLine> lines, string name)
    {
        if (name == "") throw new PhoneCommandException("name an element: its number or its text");
        // An exact match anywhere on the page wins over a partial match. A disabled element is
        // refused either way.
        return Usable(FindIn(lines, name, true) ?? FindIn(lines, name, false) ?? throw new PhoneCommandException($"no element '{name}' on this page"));
    }

    // The element named by the longest run of leading words that names one; the rest is the argument.
    static (Element, string) ResolveWithArgument(IReadOnlyList<ScreenLine> lines, string rest, bool argumentNeeded)
    {
        var words = Words.Matches(rest);
        string After(int k) => k < words.Count ? rest[words[k].Index..] : "";
        // Commands that need an argument must have at least two words.
        if (words.Count == 0 || (argumentNeeded && words.Count < 2)) throw new PhoneCommandException("name an element and what to do with it");
        // A quoted or numeric first word names the element by itself; everything after it is the
        // argument.
        if (words[0].Value.StartsWith('"') || int.TryParse(words[0].Value, out _))
            return (Usable(FindIn(lines, words[0].Value, true) ?? throw new PhoneCommandException($"no element {words[0].Value} on this page")), After(1));
        // The exact pass runs over all lengths before the partial pass. With an argument needed,
        // the last word is always left for it. Example: type User name alice, with a field
        // labelled User name: "User name alice" names nothing, "User name" names the field, and
        // alice is typed.
        foreach (bool exact in new[] { true, false })
            for (int k = argumentNeeded ? words.Count - 1 : words.Count; k >= 1; k--)
                if (FindIn(lines, rest[..(words[k - 1].Index + words[k - 1].Length)], exact) is { } element) return (Usable(element), After(k));
        throw new PhoneCommandException($"no element named at the start of '{rest}' on this page");
    }

    /// <summary>
    /// Enabled also checks ancestors, so an element inside a disabled container is refused.
    /// </summary>
    static Element Usable(Element element) => Enabled(element) ? element : throw new PhoneCommandException($"disabled: {Describe(element)}");

    // A number names the line with that number; a text names the first actionable element it names, else the
    // first actionable element after a label it names (a field's label).
    static Element FindIn(IReadOnlyList<ScreenLine> lines, string name, bool exact)
    {
        name = name.Trim();
        // Quotes force the text to be read as text, so "3" finds an element labelled 3 and not
        // line [3].
        if (name.Length > 1 && name.StartsWith('"') && name.EndsWith('"')) name = name[1..^1];
        else if (int.TryParse(name, out int number)) return lines.FirstOrDefault(l => l.Number == number)?.Element;
        bool Matches(string text) => Clean(text) is { } t && (exact ? string.Equals(t, name, StringComparison.OrdinalIgnoreCase) : t.Contains(name, StringComparison.OrdinalIgnoreCase));
        // Only numbered lines count here, so a label with the same text as a button never shadows
        // the button.
        if (lines.FirstOrDefault(l => l.Number > 0 && Names(l.Element).Any(Matches)) is { } hit) return hit.Element;
        // Failing that, a label names the first actionable line after it. For example, a label
        // Password followed by an entry lets "Password" name the entry.
        int label = lines.ToList().FindIndex(l => l.Number == 0 && Names(l.Element).Any(Matches));
        return label < 0 ? null : lines.Skip(label + 1).FirstOrDefault(l => l.Number > 0)?.Element;
    }

    static IEnumerable<string> Names(Element e)
    {
        // Null names are allowed; Matches drops them because Clean gives null for them.
        yield return e switch
        {
            Label l => l.Text, Button b => b.Text, InputView i => i.Placeholder, Picker p => p.Title, MenuItem m => m.Text,
            Image i => i.Source?.ToString(), _ => null,
        };
        yield return e.ClassId;
        yield return e.AutomationId;
        // Rows, swipe views and tappable containers are also named by the texts of their visible
        // labels. Tappable labels are left out, since their own text already counts.
        if (IsRow(e) || e is SwipeView || (Taps(e).Any() && e is not Label)) foreach (var label in Descendants(e).OfType<Label>()) yield return label.Text;
    }

    // ---- reading the screen (on the UI thread) ----
    string Screen()
    {
        var text = new StringBuilder();
        foreach (var d in PhoneHost.PendingDialogs)
            text.AppendLine($"!! {d.Kind} \"{d.Title}\"{(d.Message == null ? "" : ": " + d.Message)} -> answer {string.Join(" | ", Choices(d))}");
        var page = PhoneHost.CurrentPage;
        if (page == null) return text.AppendLine("(no page)").ToString();
        string title = null;
        // Starts at the page and goes up its parents, so a page with no title takes the title of
        // its host page.
        for (Element e = page; e != null && title == null; e = e.Parent) title = Clean((e as Page)?.Title);
        text.AppendLine($"=== {title} ({page.GetType().Name}) ===");
        foreach (var line in ReadLines())
            text.Append(' ', 2 * line.Depth).AppendLine((line.Number > 0 ? $"[{line.Number}] " : "") + line.Text + (line.Number > 0 && !Enabled(line.Element) ? " (disabled)" : ""));
        return text.ToString();
    }

    static string[] Choices(PhoneDialog d) =>
        (d.Kind == "sheet" ? d.Buttons.Append(d.Destruction).Append(d.Cancel) : new[] { d.Accept, d.Cancel }).Where(c => c != null).ToArray();

    static List<ScreenLine> ReadLines()
    {
        var lines = new List<ScreenLine>();
        var page = PhoneHost.CurrentPage;
        for (Element e = page; e != null; e = e.Parent)
            if (e is Page p) foreach (var item in p.ToolbarItems) Add(lines, item, 0);
        if (page != null) Walk(page, 0, false, lines);
        return lines;
    }

    static bool Add(List<ScreenLine> lines, Element e, int depth)
    {
        bool actionable = IsActionable(e);
        // An actionable element without a readable line still gets one (ClassId, AutomationId,
        // else its type name), so it can always be numbered. A non-actionable element without a
        // description gets no line.
        var text = Describe(e) ?? (actionable ? e.ClassId ?? e.AutomationId ?? e.GetType().Name : null);
        // Numbers run 1, 2, 3 in reading order because each new one counts the numbered lines
        // already added. A non-actionable line gets 0.
        if (text != null) lines.Add(new ScreenLine(e, depth, actionable ? lines.Count(l => l.Number > 0) + 1 : 0, text));
        return text != null;
    }

    // Inside a row or a tappable container whose line already shows its texts, only the actionable elements follow.
    static void Walk(Element e, int depth, bool quiet, List<ScreenLine> lines)
    {
        // A hidden element hides its whole subtree. Toolbar items were already listed by
        // ReadLines, and a swipe's items are listed in its own line.
        if (e is VisualElement { IsVisible: false } or ToolbarItem or SwipeItems) return;
        // Within a quiet subtree, only actionable elements get lines. The page itself gets none.
        bool shown = e is not Page && (!quiet || IsActionable(e)) && Add(lines, e, depth);
        // A compound line already shows its labels through Describe, so its subtree turns quiet.
        bool compound = IsRow(e) || (Taps(e).Any() && e is Layout or TemplatedView);
        foreach (var child in e.LogicalChildren.ToList())
            Walk(child, shown && (compound || e is SwipeView) ? depth + 1 : depth, quiet || compound, lines);
    }

    static IEnumerable<Element> Descendants(Element e) =>
        e.LogicalChildren.Where(c => c is not VisualElement { IsVisible: false }).SelectMany(c => Descendants(c).Prepend(c));

    static IEnumerable<TapGestureRecognizer> Taps(Element e) =>
        e is View view ? view.GestureRecognizers.OfType<TapGestureRecognizer>() : Enumerable.Empty<TapGestureRecognizer>();

    // A row of a list a person taps (a carousel shows its one view as plain content).
    static bool IsRow(Element e) => e.Parent is ItemsView list and not CarouselView && e != list.Header && e != list.EmptyView;

    static bool IsActionable(Element e) =>
        e is Button or InputView or Switch or Picker or DatePicker or TimePicker or MenuItem or CameraBarcodeReaderView
        || e is SwipeView { LeftItems.Count: > 0 } || IsRow(e) || Taps(e).Any();

    static bool Enabled(Element e)
    {
        // An element counts as disabled when it or any of its ancestors is disabled.
        for (; e != null; e = e.Parent)
            if (e is VisualElement { IsEnabled: false } or MenuItem { IsEnabled: false }) return false;
        return true;
    }

    /// <summary>Shown text of an element without icon-font glyphs (private-use characters) and line breaks; null when empty.</summary>
    static string Clean(string text)
    {
        // Removes characters from U+E000 to U+F8FF and turns line breaks into spaces. For example,
        // an icon glyph followed by " Save" gives "Save".
        var clean = new string((text ?? "").Where(c => c < '\uE000' || c > '\uF8FF').ToArray()).ReplaceLineEndings(" ").Trim();
        return clean == "" ? null : clean;
    }

    static string Texts(Element e) => string.Join(" | ", Descendants(e).OfType<Label>().Select(l => Clean(l.Text)).Where(t => t != null));

    static bool IsSelected(Element row) =>
        row.BindingContext != null && Equals(row.BindingContext, row.Parent switch { ListView l => l.SelectedItem, CollectionView c => c.SelectedItem, _ => null });

    /// <summary>One readable line for an element (without its number), or null for what a person does not see as such.</summary>
    public static string Describe(Element e) => e switch
    {
        Label l => Clean(l.Text),
        Button b => $"Button \"{Clean(b.Text) ?? b.ClassId ?? b.AutomationId}\"",
        Entry en => $"Entry {Clean(en.Placeholder)}: {(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}",
        SearchBar s => $"SearchBar {Clean(s.Placeholder)}: {s.Text}",
        Editor ed => $"Editor {Clean(ed.Placeholder)}: {ed.Text}",
        Switch s => $"Switch {(s.IsToggled ? "on" : "off")}",
        Picker p => $"Picker {Clean(p.Title)}: {(p.SelectedIndex >= 0 ? p.Items[p.SelectedIndex] : "-")} (of {string.Join(" | ", p.Items)})",
        DatePicker d => $"DatePicker {d.Date:yyyy-MM-dd}",
        TimePicker t => $"TimePicker {t.Time:hh\\:mm}",
        ToolbarItem t => $"Toolbar \"{Clean(t.Text) ?? t.ClassId}\"",
        MenuItem m => $"Menu \"{Clean(m.Text)}\"",
        CameraBarcodeReaderView => "Camera barcode reader (scan TEXT)",
        SwipeView { LeftItems.Count: > 0 } s => (s.Content == null ? "" : Clean(Texts(s.Content)) + " | ") + "Swipe: " + string.Join(", ", (s.LeftItems?.ToList() ?? new List<SwipeItemView>()).Select((item, i) => $"{i + 1} {Texts(item)}")),
        ActivityIndicator { IsRunning: true } => "(working...)",
        ProgressBar p => $"Progress {p.Progress:P0}",
        Image i when Taps(i).Any() => $"Image {i.ClassId ?? i.Source?.ToString()}",
        ItemsView { Cells.Count: 0, EmptyView: string empty } => Clean(empty),
        _ when IsRow(e) || Taps(e).Any() => (IsRow(e) && IsSelected(e) ? "* " : "") + (Clean(Texts(e)) ?? e.ClassId ?? e.BindingContext?.ToString()),
        _ => null,
    };
}
