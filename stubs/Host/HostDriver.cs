// The person in front of the stand-in Windows host: starts the program the way WinUI does (a UI
// thread with its queue and SynchronizationContext, then new KidsSafeDesktop.WinUI.App() and its
// launch), shows the current page as numbered text, and carries out one command at a time.
// Program.Main drives it from the console; tests drive it directly.
//
// Commands: N (tap element N) · a button's text · N = text (type into an entry/editor/search
// box and complete it; set a switch/check box on|off, a slider/stepper value, a picker item by
// number or text, a carousel page, a web view address) · N x y [x y …] (touch a graphics view:
// start, drag through the points, end) · N left|right|up|down (swipe) · back · wait S (seconds)
// · wait PageName · quit. While a dialog is open, the input answers it.
using System.Collections.Concurrent;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;

namespace KidsSafeDesktop.Stubs;

public sealed class HostDriver : IDisposable
{
    private static readonly object RunGate = new();
    private static HostDriver? s_running;

    private static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer)
        .GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)
        ?? throw new MissingMethodException(nameof(TapGestureRecognizer), "SendTapped");

    private readonly ConcurrentQueue<string> _answers = new();
    private readonly List<Exception> _errors = new();
    private DispatcherQueueController? _controller;
    private MauiWinUIApplication? _app;
    private VisualElement? _focused;
    // The UI thread's context for the current command: it counts the handlers the command started.
    private DispatcherQueueSynchronizationContext? _commandContext;

    public HostDriver(TextWriter? output = null) => Out = TextWriter.Synchronized(output ?? Console.Out);

    /// <summary>Where the host prints: errors, answered dialogs, web page titles.</summary>
    public TextWriter Out { get; }

    /// <summary>How long the UI thread must stay quiet before a command counts as done.</summary>
    public TimeSpan Settle { get; set; } = TimeSpan.FromMilliseconds(100);

    /// <summary>The longest a command waits for the UI thread to become quiet.</summary>
    public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(5);

    /// <summary>
    /// How long a command waits for the async event handlers it started (which may await a later
    /// tap) and for the first tick of the timers it started.
    /// </summary>
    public TimeSpan HandlerWait { get; set; } = TimeSpan.FromSeconds(2);

    public bool HasExited => Exited.IsCompleted;

    /// <summary>Completes when the program ends (the app quit, the window closed, or Shutdown).</summary>
    public Task Exited => _controller?.DispatcherQueue.Completion ?? Task.CompletedTask;

    /// <summary>What the UI thread threw (on Windows each would have ended the program).</summary>
    public IReadOnlyList<Exception> Errors
    {
        get { lock (_errors) return _errors.ToArray(); }
    }

    /// <summary>The page on screen: the top modal page, else the window's page, inside its NavigationPage.</summary>
    public Page? CurrentPage => _app == null || HasExited ? null : OnUi(() => _app.ShownPage);

    public Microsoft.Maui.Controls.Window? Window => _app?.Window;

    public Microsoft.UI.Xaml.Window? PlatformWindow => _app?.PlatformWindow;

    /// <summary>The dialog waiting for an answer, if any.</summary>
    public HostDialog? PendingDialog => _app?.PendingDialog;

    /// <summary>Answers for the next dialogs, used in order as they open.</summary>
    public void QueueAnswer(params string[] answers)
    {
        foreach (var answer in answers)
        {
            _answers.Enqueue(answer);
        }
    }

    /// <summary>Starts the program (without the console loop) and waits until it settles.</summary>
    public void Launch()
    {
        lock (RunGate)
        {
            // A run whose program has already ended is cleared up; one still going is not ended here.
            if (s_running is { HasExited: true } ended)
            {
                ended.Shutdown();
            }
            if (s_running != null)
            {
                throw new InvalidOperationException("A run is still going; Shutdown() it first.");
            }
            s_running = this;
        }
        try
        {
            _controller = DispatcherQueueController.CreateOnDedicatedThread();
            var queue = _controller.DispatcherQueue;
            queue.UnhandledException = Report;
            OnUi(() =>
            {
                // What WinUI's generated Main does in Application.Start: the UI thread's context, the app.
                NewCommandContext(queue);
                var app = new KidsSafeDesktop.WinUI.App();
                _app = app;
                app.Out = Out;
                app.DialogOpened += OnDialogOpened;
                app.Launch("");
                return 0;
            });
            WaitIdle();
        }
        catch
        {
            Shutdown();
            throw;
        }
    }

    /// <summary>Closes the window (Deactivated, Stopped, Destroying), ends the UI thread and frees the host for another launch.</summary>
    public void Shutdown()
    {
        var controller = _controller;
        if (controller == null)
        {
            return;
        }
        try
        {
            if (!HasExited)
            {
                if (_app != null)
                {
                    _app.Exit();
                }
                else
                {
                    controller.ShutdownQueue();
                }
                if (!controller.DispatcherQueue.Completion.Wait(TimeSpan.FromSeconds(10)))
                {
                    controller.ShutdownQueue();
                }
            }
        }
        finally
        {
            _controller = null;
            _app = null;
            _focused = null;
            // IPlatformApplication.Current and the dispatcher provider stay until the next launch
            // replaces them, so work the ended run left on other threads still finds its services.
            lock (RunGate)
            {
                if (s_running == this)
                {
                    s_running = null;
                }
            }
        }
    }

    public void Dispose() => Shutdown();

    /// <summary>Runs code on the UI thread and returns its result (app objects are read there).</summary>
    public T OnUi<T>(Func<T> func)
    {
        var queue = _controller?.DispatcherQueue ?? throw new InvalidOperationException("The program is not running.");
        if (queue.HasThreadAccess)
        {
            return func();
        }
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!queue.TryEnqueue(() =>
            {
                try { done.TrySetResult(func()); }
                catch (Exception ex) { done.TrySetException(ex); }
            }))
        {
            throw new InvalidOperationException("The program has ended.");
        }
        var finished = Task.WhenAny(done.Task, queue.Completion).Wait(TimeSpan.FromSeconds(60));
        if (!done.Task.IsCompleted)
        {
            throw new InvalidOperationException(finished ? "The program ended first." : "The UI thread is stuck.");
        }
        if (done.Task.Exception is { } error)
        {
            ExceptionDispatchInfo.Throw(error.InnerException ?? error);
        }
        return done.Task.Result;
    }

    public void OnUi(Action action) => OnUi(() => { action(); return 0; });

    private void NewCommandContext(DispatcherQueue queue)
    {
        queue.MarkCommand();
        _commandContext = new DispatcherQueueSynchronizationContext(queue);
        SynchronizationContext.SetSynchronizationContext(_commandContext);
    }

    /// <summary>
    /// Waits until the UI thread is quiet (timers aside) and the last command's async handlers have
    /// finished and its new timers have ticked once (for at most HandlerWait), or a dialog waits,
    /// or MaxWait passes.
    /// </summary>
    public void WaitIdle()
    {
        var queue = _controller?.DispatcherQueue;
        var app = _app;
        if (queue == null || app == null)
        {
            return;
        }
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed < MaxWait && !queue.Completion.IsCompleted)
        {
            if (queue.IsDrained && app.PendingDialog != null)
            {
                return;
            }
            if (queue.IsQuiet(Settle) && !app.Ticker.IsRunning
                && (((_commandContext?.OpenOperations ?? 0) == 0 && !queue.HasArmedTimers) || clock.Elapsed >= HandlerWait))
            {
                return;
            }
            Thread.Sleep(10);
        }
    }

    /// <summary>Polls a condition on the UI thread until it holds; false when the time runs out.</summary>
    public bool WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
    {
        var clock = Stopwatch.StartNew();
        var limit = timeout ?? TimeSpan.FromSeconds(15);
        while (!HasExited)
        {
            try
            {
                if (OnUi(condition))
                {
                    WaitIdle();
                    return true;
                }
            }
            catch (InvalidOperationException) when (HasExited)
            {
                break;
            }
            if (clock.Elapsed > limit)
            {
                return false;
            }
            Thread.Sleep(50);
        }
        return false;
    }

    /// <summary>Waits until the page on screen is of the named type (class name, e.g. "HomePage").</summary>
    public bool WaitForPage(string pageType, TimeSpan? timeout = null) =>
        WaitUntil(() => _app?.ShownPage?.GetType().Name == pageType, timeout);

    public T? WaitForPage<T>(TimeSpan? timeout = null) where T : Page =>
        WaitUntil(() => _app?.ShownPage is T, timeout) ? CurrentPage as T : null;

    // ---------- the screen ----------

    /// <summary>The current page as text: its name and title, the numbered elements, and an open dialog.</summary>
    public string Render()
    {
        if (_app == null || HasExited)
        {
            return "(the program has ended)";
        }
        return OnUi(() =>
        {
            var app = _app!;
            app.LayoutNow();
            var sb = new StringBuilder();
            var page = app.ShownPage;
            sb.Append("── ").Append(page?.GetType().Name ?? "(no page)");
            if (!string.IsNullOrEmpty(page?.Title)) sb.Append(" «").Append(page.Title).Append('»');
            sb.Append(" ──");
            var state = WindowState(app);
            if (state.Length > 0) sb.Append(" [").Append(state).Append(']');
            sb.AppendLine();
            foreach (var node in Scan(page))
            {
                sb.Append(node.No.ToString(CultureInfo.InvariantCulture).PadLeft(3)).Append("  ").AppendLine(Describe(node));
            }
            if (app.PendingDialog is { } dialog)
            {
                sb.AppendLine(dialog.Describe());
            }
            return sb.ToString().TrimEnd();
        });
    }

    private static string WindowState(MauiWinUIApplication app)
    {
        var window = app.PlatformWindow;
        if (window == null) return "";
        var parts = new List<string>();
        if (window.AppWindow.Presenter.Kind == AppWindowPresenterKind.FullScreen) parts.Add("full screen");
        if (window.AppWindow.IsOnTop) parts.Add("on top");
        if (window.Content is Microsoft.UI.Xaml.Controls.Grid grid
            && grid.Children.OfType<Microsoft.UI.Xaml.Shapes.Rectangle>().FirstOrDefault() is { Visibility: Microsoft.UI.Xaml.Visibility.Visible } tint)
        {
            parts.Add($"eye-care tint {(tint.Fill as Microsoft.UI.Xaml.Media.SolidColorBrush)?.Color} {tint.Opacity:0.##}");
        }
        return string.Join(", ", parts);
    }

    private sealed record Node(int No, Element View, string Kind, string Text, ItemsView? Owner = null, object? Item = null, int Index = 0);

    private static List<Node> Scan(Page? page)
    {
        var nodes = new List<Node>();
        if (page != null)
        {
            Walk(page, folded: false, nodes);
        }
        return nodes;
    }

    private static void Add(List<Node> nodes, Element view, string kind, string text, ItemsView? owner = null, object? item = null, int index = 0) =>
        nodes.Add(new Node(nodes.Count + 1, view, kind, text, owner, item, index));

    // folded: inside a tappable card or an item, whose plain text is already shown on its line.
    private static void Walk(Element e, bool folded, List<Node> nodes, string? cardKey = null)
    {
        if (e is VisualElement { IsVisible: false })
        {
            return;
        }
        switch (e)
        {
            case Button b:
                Add(nodes, b, "button", b.Text ?? "");
                return;
            case ImageButton ib:
                Add(nodes, ib, "button", ImageName(ib.Source));
                return;
            case InputView or Switch or CheckBox or Slider or Stepper or Picker:
                Add(nodes, e, e switch
                {
                    Entry => "entry",
                    Editor => "editor",
                    SearchBar => "searchbar",
                    Switch => "switch",
                    CheckBox => "checkbox",
                    Slider => "slider",
                    Stepper => "stepper",
                    _ => "picker",
                }, "");
                return;
            case GraphicsView or WebView:
                Add(nodes, e, e is WebView ? "web" : "graphics", "");
                return;
            case ItemsView items:
                WalkItems(items, folded, nodes);
                return;
            case ActivityIndicator { IsRunning: true } when !folded:
                Add(nodes, e, "busy", "");
                return;
            case ProgressBar bar when !folded:
                Add(nodes, e, "progress", $"{bar.Progress * 100:0}%");
                return;
            case View v when HasGesture(v):
                // A card's parts that do what the card does are the card, not taps of their own.
                var key = GestureKey(v);
                if (!folded || key != cardKey)
                {
                    Add(nodes, v, "tap", v is Label tapped ? TextOf(tapped) : Summary(v));
                }
                foreach (var child in Children(v)) Walk(child, folded: true, nodes, key);
                return;
            case Image image when !folded:
                var name = ImageName(image.Source);
                if (name.Length > 0) Add(nodes, image, "image", name);
                return;
            case Label label when !folded:
                var text = TextOf(label);
                if (text.Length > 0) Add(nodes, label, "label", text);
                return;
        }
        foreach (var child in Children(e))
        {
            Walk(child, folded, nodes, cardKey);
        }
    }

    private static void WalkItems(ItemsView view, bool folded, List<Node> nodes)
    {
        var items = (view.Handler as HostViewHandler)?.Items ?? [];
        if (items.Count == 0)
        {
            if (view.EmptyView is string empty) Add(nodes, view, "empty", empty);
            else if (view.EmptyView is View emptyView) Walk(emptyView, folded, nodes);
            return;
        }
        var first = 0;
        var count = items.Count;
        if (view is CarouselView carousel)
        {
            first = Math.Clamp(carousel.Position, 0, items.Count - 1);
            count = 1;
            Add(nodes, carousel, "carousel", $"{first + 1}/{items.Count}", carousel);
        }
        for (var i = first; i < first + count; i++)
        {
            var (item, itemView) = items[i];
            if (itemView is Button or ImageButton or InputView)
            {
                Walk(itemView, folded, nodes);
                continue;
            }
            var selected = view is SelectableItemsView s
                && (Equals(s.SelectedItem, item) || (s.SelectedItems?.Contains(item!) ?? false));
            // Items of a grid say their row and column.
            var cell = (view as StructuredItemsView)?.ItemsLayout is GridItemsLayout { Span: > 1 } grid
                ? $"[{i / grid.Span + 1},{i % grid.Span + 1}] "
                : "";
            Add(nodes, itemView, "item", cell + Summary(itemView) + (selected ? " ✓" : ""), view, item, i);
            var itemKey = HasGesture(itemView) ? GestureKey(itemView) : null;
            foreach (var child in Children(itemView)) Walk(child, folded: true, nodes, itemKey);
        }
    }

    private static IEnumerable<Element> Children(Element e) =>
        ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>();

    private static readonly FieldInfo? TappedField =
        typeof(TapGestureRecognizer).GetField("Tapped", BindingFlags.Instance | BindingFlags.NonPublic);

    // What a view's gestures do: their commands and handlers.
    private static string GestureKey(View v) => string.Join(";", v.GestureRecognizers.Select(g => g switch
    {
        TapGestureRecognizer tap => "tap:" + (tap.Command == null ? "" : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(tap.Command).ToString(CultureInfo.InvariantCulture))
            + string.Concat(((TappedField?.GetValue(tap) as Delegate)?.GetInvocationList() ?? []).Select(d => "," + d.Method.DeclaringType?.FullName + "." + d.Method.Name + "@" + (d.Target == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(d.Target)))),
        SwipeGestureRecognizer swipe => "swipe:" + swipe.Direction,
        _ => "",
    }));

    private static bool HasGesture(View v) =>
        v.GestureRecognizers.Any(g => g is TapGestureRecognizer or SwipeGestureRecognizer);

    private static string TextOf(Label label)
    {
        var text = label.FormattedText is { } formatted
            ? string.Concat(formatted.Spans.Select(s => s.Text))
            : label.Text ?? "";
        return OneLine(text);
    }

    private static string OneLine(string text) =>
        Regex.Replace(text.Trim(), @"\s*\n\s*", " ⏎ ");

    // The visible text inside a card or item, or what it shows when it has none.
    private static string Summary(Element root)
    {
        var texts = new List<string>();
        void Collect(Element e)
        {
            if (e is VisualElement { IsVisible: false }) return;
            if (e is Label label)
            {
                var t = TextOf(label);
                if (t.Length > 0) texts.Add(t);
                return;
            }
            if (e is Button or InputView or Picker or ItemsView) return;
            foreach (var child in Children(e)) Collect(child);
        }
        Collect(root);
        if (texts.Count == 0 && root is Image image) return ImageName(image.Source);
        var summary = string.Join(" · ", texts);
        if (summary.Length == 0) summary = root.AutomationId ?? "(blank)";
        return summary.Length > 160 ? summary[..157] + "…" : summary;
    }

    private static string ImageName(ImageSource? source) => source switch
    {
        FileImageSource file => file.File ?? "",
        UriImageSource uri => uri.Uri?.ToString() ?? "",
        _ => "",
    };

    private static string Describe(Node n)
    {
        var v = n.View;
        var line = n.Kind switch
        {
            "label" => n.Text,
            "button" => $"[{n.Text}]",
            "tap" => (HasTap((View)v) ? "(tap) " : "(swipe) ") + n.Text,
            "item" => "• " + n.Text,
            "entry" => Field("entry", ((Entry)v).IsPassword ? new string('•', ((Entry)v).Text?.Length ?? 0) : ((Entry)v).Text, ((Entry)v).Placeholder),
            "editor" => Field("editor", ((Editor)v).Text, ((Editor)v).Placeholder),
            "searchbar" => Field("search", ((SearchBar)v).Text, ((SearchBar)v).Placeholder),
            "switch" => "(switch) " + (((Switch)v).IsToggled ? "on" : "off"),
            "checkbox" => "(check) " + (((CheckBox)v).IsChecked ? "[x]" : "[ ]"),
            "slider" => $"(slider) {((Slider)v).Value:0.##} [{((Slider)v).Minimum:0.##}–{((Slider)v).Maximum:0.##}]",
            "stepper" => $"(stepper) {((Stepper)v).Value:0.##} [{((Stepper)v).Minimum:0.##}–{((Stepper)v).Maximum:0.##}]",
            "picker" => PickerLine((Picker)v),
            "graphics" => GraphicsLine((GraphicsView)v),
            "web" => WebLine(v.Handler as HostViewHandler),
            "carousel" => $"(carousel page {n.Text}; «N = page» turns)",
            "empty" => "(empty) " + n.Text,
            "image" => $"(image {n.Text})",
            "busy" => "(loading…)",
            "progress" => "(progress) " + n.Text,
            _ => n.Text,
        };
        if (v is VisualElement { IsEnabled: false }) line += " (disabled)";
        return line;
    }

    private static string WebLine(HostViewHandler? web) =>
        web?.WebUrl is not { } url ? "(web) (nothing loaded)"
        : web.WebError is { } error ? $"(web) {url} (failed: {error})"
        : $"(web) {url} «{web.WebTitle}»";

    private static bool HasTap(View v) => v.GestureRecognizers.Any(g => g is TapGestureRecognizer);

    private static string Field(string kind, string? text, string? placeholder)
    {
        var line = $"({kind}) \"{text}\"";
        return string.IsNullOrEmpty(placeholder) ? line : line + $" ‹{placeholder}›";
    }

    private static string PickerLine(Picker picker)
    {
        var p = (IPicker)picker;
        var choices = Enumerable.Range(0, p.GetCount()).Select(i => $"{i + 1}) {p.GetItem(i)}");
        var chosen = picker.SelectedIndex >= 0 && picker.SelectedIndex < p.GetCount() ? p.GetItem(picker.SelectedIndex) : "";
        var title = string.IsNullOrEmpty(picker.Title) ? "" : $" ‹{picker.Title}›";
        return $"(picker) \"{chosen}\"{title}: {string.Join("  ", choices)}";
    }

    private static string GraphicsLine(GraphicsView view)
    {
        var drawn = (view.Handler as HostViewHandler)?.DrawnText ?? [];
        var text = string.Join(" ", drawn);
        if (text.Length > 200) text = text[..197] + "…";
        var line = $"(graphics {view.Width:0}x{view.Height:0} {view.Drawable?.GetType().Name})";
        return text.Length > 0 ? line + " " + text : line;
    }

    // ---------- commands ----------

    /// <summary>Carries out one command (see the top of this file), waits until the UI settles, and says what it did.</summary>
    public string Execute(string command)
    {
        if (_app == null || HasExited)
        {
            return "the program has ended";
        }
        var text = command.Trim();
        string reply;
        if (text == "quit")
        {
            Shutdown();
            return "bye";
        }
        var wait = Regex.Match(text, @"^wait\s+(\S+)$");
        if (wait.Success && _app.PendingDialog == null)
        {
            reply = Wait(wait.Groups[1].Value);
        }
        else
        {
            try
            {
                reply = OnUi(() => Perform(text));
            }
            catch (Exception ex) when (ex is not InvalidOperationException || !HasExited)
            {
                Report(ex);
                reply = $"error: {ex.GetType().Name}: {ex.Message}";
            }
        }
        WaitIdle();
        return reply;
    }

    private string Wait(string what)
    {
        if (double.TryParse(what, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
        {
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            return "";
        }
        return WaitForPage(what, TimeSpan.FromSeconds(30))
            ? ""
            : $"still not on {what} (on {CurrentPage?.GetType().Name})";
    }

    private string Perform(string text)
    {
        var app = _app!;
        NewCommandContext(app.Queue);
        if (app.PendingDialog is { } dialog)
        {
            return dialog.TryAnswer(text, out var error) ? "" : error!;
        }
        if (text.Length == 0)
        {
            return "";
        }
        if (text == "back")
        {
            return Back(app);
        }
        var nodes = Scan(app.ShownPage);
        Match m;
        if ((m = Regex.Match(text, @"^(\d+)\s*=\s?(.*)$")).Success)
        {
            return Pick(nodes, m.Groups[1].Value) is { } node ? Input(node, m.Groups[2].Value) : NoSuch(m.Groups[1].Value);
        }
        if ((m = Regex.Match(text, @"^(\d+)\s+(left|right|up|down)$", RegexOptions.IgnoreCase)).Success)
        {
            return Pick(nodes, m.Groups[1].Value) is { } node ? Swipe(node, m.Groups[2].Value) : NoSuch(m.Groups[1].Value);
        }
        if ((m = Regex.Match(text, @"^(\d+)((?:\s+-?\d+(?:\.\d+)?){2,})$")).Success)
        {
            var numbers = m.Groups[2].Value.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (numbers.Length % 2 != 0) return "give points as x y pairs";
            var points = Enumerable.Range(0, numbers.Length / 2).Select(i => new PointF(numbers[2 * i], numbers[2 * i + 1])).ToArray();
            return Pick(nodes, m.Groups[1].Value) is { View: GraphicsView g } ? Touch(g, points) : "that is not a graphics view";
        }
        if (Regex.IsMatch(text, @"^\d+$"))
        {
            return Pick(nodes, text) is { } node ? Tap(node) : NoSuch(text);
        }
        var byText = nodes.FirstOrDefault(n => n.Kind == "button" && n.Text == text)
            ?? nodes.FirstOrDefault(n => n.Text == text)
            ?? nodes.FirstOrDefault(n => n.Kind is "button" or "tap" or "item" && n.Text.Contains(text, StringComparison.OrdinalIgnoreCase))
            ?? nodes.FirstOrDefault(n => n.Text.Contains(text, StringComparison.OrdinalIgnoreCase));
        return byText != null ? Tap(byText) : $"nothing called «{text}» here";
    }

    private static Node? Pick(List<Node> nodes, string number) =>
        int.TryParse(number, out var n) && n >= 1 && n <= nodes.Count ? nodes[n - 1] : null;

    private static string NoSuch(string number) => $"no element {number}";

    private static string Back(MauiWinUIApplication app)
    {
        var window = app.Window!;
        if (((IWindow)window).BackButtonClicked())
        {
            return "";
        }
        if (window.Navigation.ModalStack.Count > 0)
        {
            _ = window.Navigation.PopModalAsync();
            return "";
        }
        return "nothing to go back to";
    }

    private string Tap(Node n)
    {
        var v = n.View;
        if (v is VisualElement { IsEnabled: false })
        {
            return $"{n.No} is disabled";
        }
        switch (n.Kind)
        {
            case "button":
                var button = (IButton)v;
                button.Pressed();
                button.Released();
                button.Clicked();
                return "";
            case "switch":
                ((Switch)v).IsToggled = !((Switch)v).IsToggled;
                return "";
            case "checkbox":
                ((CheckBox)v).IsChecked = !((CheckBox)v).IsChecked;
                return "";
            case "item":
                Select(n);
                FireTaps((View)v);
                return "";
            case "tap":
                return FireTaps((View)v) ? "" : $"{n.No} only swipes («{n.No} left»)";
            case "graphics":
                var g = (GraphicsView)v;
                return Touch(g, [new PointF((float)g.Width / 2, (float)g.Height / 2)]);
            case "entry" or "editor" or "searchbar":
                Focus((VisualElement)v);
                return $"type with «{n.No} = text»";
            case "picker" or "slider" or "stepper" or "carousel" or "web":
                return $"set it with «{n.No} = …»";
        }
        // A label or picture inside something tappable: the tap lands on that.
        for (var p = v.Parent; p != null; p = p.Parent)
        {
            if (p is View parent && HasTap(parent))
            {
                FireTaps(parent);
                return "";
            }
        }
        return $"nothing to tap at {n.No}";
    }

    private static bool FireTaps(View view)
    {
        var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
        foreach (var tap in taps)
        {
            try
            {
                SendTapped.Invoke(tap, [view, null]);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Throw(ex.InnerException);
            }
        }
        return taps.Count > 0;
    }

    private static void Select(Node n)
    {
        switch (n.Owner)
        {
            case CarouselView carousel:
                carousel.Position = n.Index;
                break;
            case SelectableItemsView { SelectionMode: SelectionMode.Single } single:
                single.SelectedItem = n.Item;
                break;
            case SelectableItemsView { SelectionMode: SelectionMode.Multiple } multiple:
                if (!multiple.SelectedItems.Remove(n.Item!))
                {
                    multiple.SelectedItems.Add(n.Item!);
                }
                break;
        }
    }

    private void Focus(VisualElement view)
    {
        if (_focused != null && _focused != view)
        {
            ((IView)_focused).IsFocused = false;
        }
        _focused = view;
        ((IView)view).IsFocused = true;
    }

    private string Input(Node n, string value)
    {
        var v = n.View;
        if (v is VisualElement { IsEnabled: false })
        {
            return $"{n.No} is disabled";
        }
        switch (v)
        {
            case Entry entry:
                Focus(entry);
                entry.Text = value;
                ((IEntry)entry).Completed();
                return "";
            case Editor editor:
                Focus(editor);
                editor.Text = value;
                ((IView)editor).IsFocused = false;
                _focused = null;
                ((IEditor)editor).Completed();
                return "";
            case SearchBar search:
                Focus(search);
                search.Text = value;
                ((ISearchBar)search).SearchButtonPressed();
                return "";
            case Switch sw:
                return ParseSwitch(value) is { } on ? Set(() => sw.IsToggled = on) : "say on or off";
            case CheckBox check:
                return ParseSwitch(value) is { } ticked ? Set(() => check.IsChecked = ticked) : "say on or off";
            case Slider or Stepper:
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return "give a number";
                if (v is Slider slider)
                {
                    // A drag from the old value to the new one, as the platform's slider reports it.
                    ((ISlider)slider).DragStarted();
                    slider.Value = number;
                    ((ISlider)slider).DragCompleted();
                }
                else ((Stepper)v).Value = number;
                return "";
            case Picker picker:
                var p = (IPicker)picker;
                var index = int.TryParse(value, out var k) && k >= 1 && k <= p.GetCount()
                    ? k - 1
                    : Enumerable.Range(0, p.GetCount()).FirstOrDefault(i => p.GetItem(i) == value.Trim(), -1);
                if (index < 0) return $"«{value}» is not one of its items";
                picker.SelectedIndex = index;
                return "";
            case CarouselView carousel when int.TryParse(value, out var page):
                carousel.Position = Math.Clamp(page - 1, 0, Math.Max(0, ((carousel.Handler as HostViewHandler)?.Items.Count ?? 1) - 1));
                return "";
            case WebView web when web.Handler is HostViewHandler handler:
                handler.LoadUrl(value.Trim());
                return "";
        }
        return $"{n.No} takes no input";
    }

    private static string Set(Action set)
    {
        set();
        return "";
    }

    private static bool? ParseSwitch(string value) => value.Trim().ToLowerInvariant() switch
    {
        "on" or "1" or "true" or "yes" or "y" or "开" or "是" => true,
        "off" or "0" or "false" or "no" or "n" or "关" or "否" => false,
        _ => null,
    };

    private static string Touch(GraphicsView view, PointF[] points)
    {
        IGraphicsView g = view;
        g.StartInteraction([points[0]]);
        foreach (var p in points.Skip(1))
        {
            g.DragInteraction([p]);
        }
        var last = points[^1];
        g.EndInteraction([last], last.X >= 0 && last.Y >= 0 && last.X <= view.Width && last.Y <= view.Height);
        return "";
    }

    private static string Swipe(Node n, string direction)
    {
        var dir = Enum.Parse<SwipeDirection>(direction, ignoreCase: true);
        for (Element? e = n.View; e != null; e = e.Parent)
        {
            if (e is View view
                && view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(s => s.Direction.HasFlag(dir)).ToList() is { Count: > 0 } swipes)
            {
                foreach (var swipe in swipes)
                {
                    swipe.SendSwiped(view, dir);
                }
                return "";
            }
        }
        return $"nothing at {n.No} swipes {direction}";
    }

    // ---------- the platform's reports ----------

    private void OnDialogOpened(HostDialog dialog)
    {
        if (!_answers.TryDequeue(out var answer))
        {
            return;
        }
        Out.WriteLine(dialog.Describe());
        Out.WriteLine(dialog.TryAnswer(answer, out var error) ? $"   → {answer}" : $"   queued answer «{answer}» does not fit: {error}");
    }

    private void Report(Exception ex)
    {
        lock (_errors)
        {
            _errors.Add(ex);
        }
        Out.WriteLine("[error] " + ex);
    }
}
