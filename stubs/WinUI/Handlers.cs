// Stand-in for MAUI's Windows handlers (ApplicationHandler, WindowHandler and the view handlers
// over WinUI controls). Here every view's platform view is a bare FrameworkElement: the handlers
// give each view of the shown page its handler (so pages are "platform enabled", Loaded fires and
// dialogs reach the host), measure and arrange the page the way the platform layout pass would
// (estimated text sizes), finish stack navigation and scrolls, draw GraphicsViews onto a canvas
// that keeps the text drawn, realise CollectionView/CarouselView items from their templates, and
// "load" WebView pages: Navigating, reading the local file or loopback address, Navigated, title.
using System.Collections.Specialized;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using FrameworkElement = Microsoft.UI.Xaml.FrameworkElement;

namespace KidsSafeDesktop.Stubs;

public sealed class HostApplicationHandler : ElementHandler<IApplication, Microsoft.UI.Xaml.Application>
{
    private static readonly IPropertyMapper<IApplication, HostApplicationHandler> Mapper =
        new PropertyMapper<IApplication, HostApplicationHandler>();

    private static readonly CommandMapper<IApplication, HostApplicationHandler> Commands = new()
    {
        ["Terminate"] = (h, _, _) => h.PlatformView.Exit(),
        // The program has one window; closing it ends the app, as on Windows.
        ["CloseWindow"] = (h, _, _) => h.PlatformView.Exit(),
        ["ActivateWindow"] = (h, _, _) => (h.PlatformView as MauiWinUIApplication)?.PlatformWindow?.Activate(),
    };

    public HostApplicationHandler() : base(Mapper, Commands)
    {
    }

    protected override Microsoft.UI.Xaml.Application CreatePlatformElement() =>
        MauiContext!.Services.GetRequiredService<Microsoft.UI.Xaml.Application>();
}

public sealed class HostWindowHandler : ElementHandler<IWindow, Microsoft.UI.Xaml.Window>
{
    private static readonly IPropertyMapper<IWindow, HostWindowHandler> Mapper = new PropertyMapper<IWindow, HostWindowHandler>
    {
        ["Content"] = MapContent,
        ["Title"] = (h, w) => h.PlatformView.Title = w.Title ?? "",
    };

    /// <summary>
    /// Display density is always answered with 1 here, unlike MAUI on Windows, which reports the
    /// window's rasterization scale, so a scaled display is never seen.
    /// </summary>
    private static readonly CommandMapper<IWindow, HostWindowHandler> Commands = new()
    {
        ["RequestDisplayDensity"] = (_, _, a) => (a as DisplayDensityRequest)?.TrySetResult(1f),
    };

    // The window's root view: it stays the window's content while pages change inside it.
    private readonly Microsoft.UI.Xaml.Controls.ContentControl _root = new();

    public HostWindowHandler() : base(Mapper, Commands)
    {
    }

    protected override Microsoft.UI.Xaml.Window CreatePlatformElement() =>
        MauiContext!.Services.GetRequiredService<Microsoft.UI.Xaml.Window>();

    protected override void ConnectHandler(Microsoft.UI.Xaml.Window platformView)
    {
        base.ConnectHandler(platformView);
        if (VirtualView is Element window)
        {
            window.ChildAdded += OnChildAdded;
        }
    }

    protected override void DisconnectHandler(Microsoft.UI.Xaml.Window platformView)
    {
        if (VirtualView is Element window)
        {
            window.ChildAdded -= OnChildAdded;
        }
        base.DisconnectHandler(platformView);
    }

    // A modal page is shown over the window's page: it gets its handler as it opens.
    private void OnChildAdded(object? sender, ElementEventArgs e)
    {
        if (e.Element is Page page && MauiContext != null && ((IView)page).Handler?.MauiContext != MauiContext)
        {
            page.ToHandler(MauiContext);
            MauiContext.Services.GetService<MauiWinUIApplication>()?.RequestLayout();
        }
    }

    private static void MapContent(HostWindowHandler handler, IWindow window)
    {
        handler.PlatformView.Content ??= handler._root;
        handler._root.Content = window.Content is { } page ? page.ToPlatform(handler.MauiContext!) : null;
        handler.MauiContext!.Services.GetService<MauiWinUIApplication>()?.RequestLayout();
    }
}

public sealed class HostViewHandler : ViewHandler<IView, FrameworkElement>, IWebViewDelegate
{
    private static readonly IPropertyMapper<IView, HostViewHandler> Mapper = new PropertyMapper<IView, HostViewHandler>
    {
        ["Source"] = (h, v) => { if (v is IWebView web) web.Source?.Load(h); },
        ["ItemsSource"] = (h, _) => h.SyncItems(),
        ["ItemTemplate"] = (h, _) => h.SyncItems(),
        ["EmptyView"] = (h, _) => h.SyncItems(),
        ["Drawable"] = (h, _) => h.RequestDraw(),
    };

    /// <summary>
    /// Focus only sets IsFocused and always reports success, whereas the WinUI handler asks the
    /// control to take keyboard focus and reports whether it did.
    /// </summary>
    private static readonly CommandMapper<IView, HostViewHandler> Commands = new()
    {
        ["InvalidateMeasure"] = (h, _, _) => h.Host?.RequestLayout(),
        ["Focus"] = (_, v, a) => { v.IsFocused = true; (a as FocusRequest)?.TrySetResult(true); },
        ["Unfocus"] = (_, v, _) => v.IsFocused = false,
        ["RequestNavigation"] = (h, _, a) => h.FinishNavigation((NavigationRequest)a!),
        ["RequestScrollTo"] = (h, _, a) => h.ScrollTo((ScrollToRequest)a!),
        ["Invalidate"] = (h, _, _) => h.RequestDraw(),
        ["GoBack"] = (h, _, _) => h.WebGo(-1),
        ["GoForward"] = (h, _, _) => h.WebGo(1),
        ["Reload"] = (h, _, _) => h.WebGo(0),
        // No script engine: scripts run as if they returned nothing.
        ["Eval"] = (_, _, _) => { },
        ["EvaluateJavaScriptAsync"] = (_, _, a) => (a as EvaluateJavaScriptAsyncRequest)?.TrySetResult(null!),
    };

    private readonly List<(object? Item, View View)> _items = new();
    private INotifyCollectionChanged? _observed;
    private bool _drawPending;
    private Size _drawnSize;
    private readonly List<string> _history = new();
    private int _at = -1;

    public HostViewHandler() : base(Mapper, Commands)
    {
    }

    private MauiWinUIApplication? Host => MauiContext?.Services.GetService<MauiWinUIApplication>();

    /// <summary>The realised items of a CollectionView/CarouselView, in order.</summary>
    public IReadOnlyList<(object? Item, View View)> Items => _items;

    /// <summary>The text a GraphicsView's drawable drew the last time it was drawn.</summary>
    public IReadOnlyList<string> DrawnText { get; private set; } = [];

    /// <summary>The address a web view shows (or failed to load), its page title, and why it failed.</summary>
    public string? WebUrl { get; private set; }

    public string? WebTitle { get; private set; }

    public string? WebError { get; private set; }

    protected override FrameworkElement CreatePlatformView() => new();

    protected override void ConnectHandler(FrameworkElement platformView)
    {
        base.ConnectHandler(platformView);
        if (VirtualView is Element element)
        {
            element.ChildAdded += OnChildAdded;
            foreach (var child in ((IVisualTreeElement)element).GetVisualChildren())
            {
                Adopt(child as Element);
            }
        }
        Host?.RequestLayout();
    }

    protected override void DisconnectHandler(FrameworkElement platformView)
    {
        if (VirtualView is Element element)
        {
            element.ChildAdded -= OnChildAdded;
        }
        if (_observed != null)
        {
            _observed.CollectionChanged -= OnItemsChanged;
            _observed = null;
        }
        base.DisconnectHandler(platformView);
    }

    private void OnChildAdded(object? sender, ElementEventArgs e) => Adopt(e.Element);

    // A view that joins the shown tree gets its handler, as the platform builds its control.
    private void Adopt(Element? child)
    {
        if (child is IView view && MauiContext != null && view.Handler?.MauiContext != MauiContext)
        {
            view.ToHandler(MauiContext);
        }
    }

    // ---------- layout ----------

    public override Size GetDesiredSize(double widthConstraint, double heightConstraint)
    {
        var v = VirtualView;
        if (v == null)
        {
            return Size.Zero;
        }
        var wc = Constrain(widthConstraint, v.Width, v.MaximumWidth);
        var hc = Constrain(heightConstraint, v.Height, v.MaximumHeight);
        var size = v is ICrossPlatformLayout layout ? layout.CrossPlatformMeasure(wc, hc) : Intrinsic(v, wc, hc);
        var w = IsSet(v.Width) ? v.Width : size.Width;
        var h = IsSet(v.Height) ? v.Height : size.Height;
        return new Size(Clamp(w, v.MinimumWidth, v.MaximumWidth), Clamp(h, v.MinimumHeight, v.MaximumHeight));
    }

    public override void PlatformArrange(Rect frame)
    {
        if (VirtualView is ICrossPlatformLayout layout)
        {
            layout.CrossPlatformArrange(new Rect(0, 0, frame.Width, frame.Height));
        }
        else if (VirtualView is ItemsView)
        {
            LayOutItems(frame.Width, frame.Height, arrange: true);
        }
        if (VirtualView is IGraphicsView && frame.Size != _drawnSize)
        {
            RequestDraw();
        }
    }

    private static bool IsSet(double d) => d >= 0 && !double.IsInfinity(d);

    private static double Constrain(double constraint, double size, double max)
    {
        if (IsSet(size)) constraint = size;
        if (IsSet(max)) constraint = Math.Min(constraint, max);
        return constraint;
    }

    private static double Clamp(double size, double min, double max)
    {
        if (IsSet(max)) size = Math.Min(size, max);
        if (IsSet(min)) size = Math.Max(size, min);
        return size;
    }

    private static double Fill(double constraint, double otherwise) =>
        double.IsInfinity(constraint) || double.IsNaN(constraint) ? otherwise : constraint;

    private Size Intrinsic(IView v, double wc, double hc)
    {
        switch (v)
        {
            case ILabel label:
                var text = v is Label { FormattedText: { } formatted }
                    ? string.Concat(formatted.Spans.Select(s => s.Text))
                    : label.Text;
                return TextSize(text, label.Font.Size, wc, label.Padding);
            case IButton and ITextButton button:
                var inner = TextSize(button.Text, button.Font.Size, wc - 28, default);
                return new Size(inner.Width + 28, Math.Max(40, inner.Height + 16));
            case IButton:
            case ICheckBox:
                return new Size(40, 40);
            case IEditor:
                return new Size(Fill(wc, 300), 100);
            case IEntry:
            case ISearchBar:
            case IPicker:
            case IDatePicker:
            case ITimePicker:
                return new Size(Fill(wc, 200), 40);
            case ISwitch:
                return new Size(52, 32);
            case IStepper:
                return new Size(104, 32);
            case ISlider:
                return new Size(Fill(wc, 200), 32);
            case IProgress:
                return new Size(Fill(wc, 200), 6);
            case IActivityIndicator:
            case IShapeView:
                return new Size(40, 40);
            case Microsoft.Maui.IImage:
                // An image takes at most 100 by 100 whatever its source, unlike the platform image
                // control, which measures from the loaded picture's own size.
                return new Size(Math.Min(wc, 100), Math.Min(hc, 100));
            case IIndicatorView dots:
                return new Size(dots.Count * 14, 14);
            case ItemsView when _items.Count > 0:
                var content = LayOutItems(Fill(wc, 400), hc, arrange: false);
                return new Size(Fill(wc, content.Width), double.IsInfinity(hc) ? content.Height : hc);
            default:
                // Graphics, web and empty item views take the room they are given.
                return new Size(Fill(wc, 400), Fill(hc, 300));
        }
    }

    /// <summary>Text laid out at about 0.55 em a Latin letter and 1 em a CJK character or emoji.</summary>
    private static Size TextSize(string? text, double fontSize, double widthConstraint, Thickness padding)
    {
        if (string.IsNullOrEmpty(text))
        {
            return new Size(padding.HorizontalThickness, padding.VerticalThickness);
        }
        var em = fontSize > 0 ? fontSize : 14;
        var available = widthConstraint - padding.HorizontalThickness;
        double widest = 0;
        var lines = 0;
        foreach (var line in text.Split('\n'))
        {
            var width = line.Sum(c => char.IsLowSurrogate(c) ? 0 : c >= 0x2E80 || char.IsHighSurrogate(c) ? em : em * 0.55);
            var wraps = available > 0 && !double.IsInfinity(available) && width > available
                ? (int)Math.Ceiling(width / available)
                : 1;
            lines += wraps;
            widest = Math.Max(widest, wraps > 1 ? available : width);
        }
        return new Size(widest + padding.HorizontalThickness, lines * em * 1.33 + padding.VerticalThickness);
    }

    // ---------- items ----------

    private void SyncItems()
    {
        if (VirtualView is not ItemsView view || MauiContext == null)
        {
            return;
        }
        if (!ReferenceEquals(_observed, view.ItemsSource))
        {
            if (_observed != null) _observed.CollectionChanged -= OnItemsChanged;
            _observed = view.ItemsSource as INotifyCollectionChanged;
            if (_observed != null) _observed.CollectionChanged += OnItemsChanged;
        }
        var old = new List<(object? Item, View View)>(_items);
        _items.Clear();
        foreach (var item in view.ItemsSource?.Cast<object?>() ?? [])
        {
            var i = old.FindIndex(o => Equals(o.Item, item));
            View itemView;
            if (i >= 0)
            {
                itemView = old[i].View;
                old.RemoveAt(i);
            }
            else
            {
                var template = view.ItemTemplate;
                if (template is DataTemplateSelector selector)
                {
                    template = selector.SelectTemplate(item, view);
                }
                itemView = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                itemView.BindingContext = item;
                view.AddLogicalChild(itemView);
            }
            _items.Add((item, itemView));
        }
        foreach (var gone in old)
        {
            view.RemoveLogicalChild(gone.View);
        }
        if (_items.Count == 0 && view.EmptyView is View empty && empty.Parent == null)
        {
            view.AddLogicalChild(empty);
        }
        Host?.RequestLayout();
    }

    private void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (Host is { } host && !host.Queue.HasThreadAccess)
        {
            host.Queue.TryEnqueue(SyncItems);
            return;
        }
        SyncItems();
    }

    // Vertical lists, grids of Span columns, horizontal rows; a carousel shows one item at a time.
    private Size LayOutItems(double width, double height, bool arrange)
    {
        var view = VirtualView as ItemsView;
        if (view is CarouselView)
        {
            foreach (var (_, itemView) in _items)
            {
                ((IView)itemView).Measure(width, Fill(height, 300));
                if (arrange) ((IView)itemView).Arrange(new Rect(0, 0, width, height));
            }
            return new Size(width, Fill(height, 300));
        }
        var layout = (view as StructuredItemsView)?.ItemsLayout;
        if (layout is LinearItemsLayout { Orientation: ItemsLayoutOrientation.Horizontal } row)
        {
            double x = 0, tallest = 0;
            foreach (var (_, itemView) in _items)
            {
                var size = ((IView)itemView).Measure(double.PositiveInfinity, Fill(height, 300));
                if (arrange) ((IView)itemView).Arrange(new Rect(x, 0, size.Width, Fill(height, size.Height)));
                x += size.Width + row.ItemSpacing;
                tallest = Math.Max(tallest, size.Height);
            }
            return new Size(x, tallest);
        }
        var span = layout is GridItemsLayout grid ? Math.Max(1, grid.Span) : 1;
        var gap = layout switch
        {
            GridItemsLayout g => g.VerticalItemSpacing,
            LinearItemsLayout l => l.ItemSpacing,
            _ => 0,
        };
        var columnWidth = width / span;
        double y = 0;
        for (var first = 0; first < _items.Count; first += span)
        {
            double rowHeight = 0;
            var sizes = new List<Size>();
            for (var i = first; i < Math.Min(first + span, _items.Count); i++)
            {
                var size = ((IView)_items[i].View).Measure(columnWidth, double.PositiveInfinity);
                sizes.Add(size);
                rowHeight = Math.Max(rowHeight, size.Height);
            }
            if (arrange)
            {
                for (var i = first; i < Math.Min(first + span, _items.Count); i++)
                {
                    ((IView)_items[i].View).Arrange(new Rect((i - first) * columnWidth, y, columnWidth, rowHeight));
                }
            }
            y += rowHeight + gap;
        }
        return new Size(width, Math.Max(0, y - gap));
    }

    // ---------- navigation and scrolling ----------

    // The platform shows the new top page, then tells the NavigationPage it is done.
    private void FinishNavigation(NavigationRequest request)
    {
        var stack = request.NavigationStack;
        Host?.Queue.TryEnqueue(() =>
        {
            if (VirtualView is not IStackNavigation navigation || stack.Count == 0)
            {
                return;
            }
            Adopt(stack[^1] as Element);
            navigation.NavigationFinished(stack);
            Host?.RequestLayout();
        });
    }

    private void ScrollTo(ScrollToRequest request)
    {
        if (VirtualView is not IScrollView scroll)
        {
            return;
        }
        // The offsets are applied at once and taken as given: the request's Instant flag is not
        // read and the values are not clamped, unlike the WinUI ScrollViewer, which limits offsets
        // to its scrollable range.
        scroll.HorizontalOffset = request.HorizontalOffset;
        scroll.VerticalOffset = request.VerticalOffset;
        Host?.Queue.TryEnqueue(scroll.ScrollFinished);
    }

    // ---------- graphics ----------

    private void RequestDraw()
    {
        if (_drawPending || VirtualView is not IGraphicsView || Host is not { } host)
        {
            return;
        }
        _drawPending = true;
        host.Queue.TryEnqueue(Draw);
    }

    private void Draw()
    {
        _drawPending = false;
        if (VirtualView is not IGraphicsView view || view.Drawable == null)
        {
            return;
        }
        var frame = view.Frame;
        if (frame.Width <= 0 || frame.Height <= 0)
        {
            return;
        }
        var canvas = new HostCanvas();
        view.Drawable.Draw(canvas, new RectF(0, 0, (float)frame.Width, (float)frame.Height));
        _drawnSize = frame.Size;
        DrawnText = canvas.Texts;
    }

    // ---------- web ----------

    void IWebViewDelegate.LoadUrl(string? url) => LoadUrl(url ?? "");

    void IWebViewDelegate.LoadHtml(string? html, string? baseUrl) =>
        _ = NavigateAsync(WebNavigationEvent.NewPage, string.IsNullOrEmpty(baseUrl) ? "about:blank" : baseUrl, html ?? "", -1);

    /// <summary>Opens an address in the web view, as following a link would.</summary>
    public void LoadUrl(string url) => _ = NavigateAsync(WebNavigationEvent.NewPage, url, null, -1);

    private void WebGo(int delta)
    {
        var target = _at + delta;
        if (_at < 0 || target < 0 || target >= _history.Count)
        {
            return;
        }
        var evt = delta < 0 ? WebNavigationEvent.Back : delta > 0 ? WebNavigationEvent.Forward : WebNavigationEvent.Refresh;
        _ = NavigateAsync(evt, _history[target], null, target);
    }

    private async Task NavigateAsync(WebNavigationEvent evt, string url, string? html, int historyIndex)
    {
        // The platform starts navigating after the call that asked for it has returned.
        await Task.Yield();
        if (VirtualView is not IWebView web || web.Navigating(evt, url))
        {
            return;
        }
        string? title = null;
        string? failure = null;
        try
        {
            title = TitleOf(html ?? await FetchAsync(url));
        }
        catch (Exception ex)
        {
            failure = ex.Message;
        }
        if (VirtualView != web)
        {
            return;
        }
        if (failure == null)
        {
            if (historyIndex >= 0)
            {
                _at = historyIndex;
            }
            else
            {
                _history.RemoveRange(_at + 1, _history.Count - _at - 1);
                _history.Add(url);
                _at = _history.Count - 1;
            }
            web.CanGoBack = _at > 0;
            web.CanGoForward = _at < _history.Count - 1;
        }
        WebUrl = url;
        WebTitle = title;
        WebError = failure;
        Host?.Out.WriteLine(failure == null ? $"[web] {url} «{title}»" : $"[web] {url} failed: {failure}");
        web.Navigated(evt, url, failure == null ? WebNavigationResult.Success : WebNavigationResult.Failure);
    }

    // Local files and this machine's own servers load; there is no other network here.
    private static async Task<string> FetchAsync(string url)
    {
        if (url == "about:blank")
        {
            return "";
        }
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            // A relative address names a file packaged with the app.
            return await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "Resources", "Raw", url));
        }
        if (uri.IsFile)
        {
            return await File.ReadAllTextAsync(uri.LocalPath);
        }
        if ((uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && uri.IsLoopback)
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            return await http.GetStringAsync(uri);
        }
        throw new InvalidOperationException("no network here beyond this machine");
    }

    private static string? TitleOf(string html)
    {
        var match = Regex.Match(html, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value).Trim() : null;
    }
}
