using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace KidsSafeDesktop.Controls;

/// <summary>
/// 启动器画布。
/// 桌面是单页滚动网格；手机则按可用像素动态分页，每页三到六行。
/// 点击统一由图标、图标框和名称接住。
/// </summary>
public partial class LauncherGridView : Grid
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
        nameof(ItemsSource), typeof(IEnumerable), typeof(LauncherGridView), default(IEnumerable),
        propertyChanged: OnItemsSourceChanged);

    public IEnumerable? ItemsSource
    {
        get => (IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    private static void OnItemsSourceChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        (bindable as LauncherGridView)?.SetItems(newValue as IEnumerable);
    }

    /// <summary>点击某个图标时触发。</summary>
    public event EventHandler<LauncherItem>? ItemTapped;

    private readonly List<LauncherItem> _items = new();
    private DateTime _lastTapAt = DateTime.MinValue;

    private async void OnTileTapped(object? sender, EventArgs e)
    {
        // 快速重复点击在这里被忽略，避免一次点击生成多个操作任务。
        DateTime now = DateTime.UtcNow;
        // Taps closer than 400 ms to the last accepted tap are dropped. One tap can reach the
        // Grid, Frame and Border recognizers, and this window also absorbs repeated taps.
        if ((now - _lastTapAt).TotalMilliseconds < 400) return;
        // The time is stored before the animation is awaited, so a second tap during the pop
        // animation is also dropped.
        _lastTapAt = now;

        if (sender is not View view || view.BindingContext is not LauncherItem item) return;

        // 先播放按压动画，再触发动作。
        await Helpers.UiFx.PopAsync(view, 60, 90);

        try
        {
            ItemTapped?.Invoke(this, item);
        }
        catch (Exception ex)
        {
            // This is an async void handler, so a handler exception is reported here instead of
            // escaping to the dispatcher.
            Helpers.NavFx.ReportAsync("打不开", ex);
        }
    }

    #region 切图控件

    private readonly DataTemplate _tileTemplate;
    private readonly bool _pagedMode;
    private readonly ObservableCollection<View> _pages = new();
    private double _tileWidth;
    private double _pageWidth;
    private double _pageHeight;
    private int _capacity;
    private bool _rebuilding;
    private bool _rebuildQueued;
    private INotifyCollectionChanged? _observed;

    /// <summary>页面圆点预留的高度。网格会先留出这一块，再把图标按剩余空间计算。</summary>
    private const double DotsHeight = 22;
    /// <summary>图标下方名称行预留的高度。</summary>
    private const double NameRowExtra = 46;

    public LauncherGridView()
    {
        InitializeComponent();
        _tileTemplate = (DataTemplate)Resources["TileTemplate"];

        // 按平台直接定模式：桌面/网页走滚动网格，手机走分页。
        // 不用运行时切换——绑定内容、外部绑定（ItemTapped）都不必在切换时搬来搬去，
        // 只是其中一个容器装、另一个不装。
        _pagedMode = DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS;
        WrapScroll.IsVisible = !_pagedMode;
        Pager.IsVisible = _pagedMode;

        WrapFlex.ChildAdded += OnTileChildAdded;

        if (_pagedMode)
        {
            Pager.ItemsSource = _pages;
            Pager.PositionChanged += OnPagePositionChanged;
        }
    }

    /// <summary>换绑启动源：新列表上的集合变更再触发一次重排。</summary>
    private void SetItems(IEnumerable? source)
    {
        if (_observed is not null)
        {
            // Detaches from the previous list so its later changes no longer rebuild the pages.
            _observed.CollectionChanged -= OnItemsCollectionChanged;
            _observed = null;
        }

        _items.Clear();
        if (source is not null)
        {
            foreach (object entry in source)
                if (entry is LauncherItem item) _items.Add(item);
        }

        if (!_pagedMode)
        {
            // On desktop the bindable layout follows the source directly, so no subscription or
            // paging is needed.
            BindableLayout.SetItemsSource(WrapFlex, source);
            return;
        }

        if (source is INotifyCollectionChanged observable)
        {
            _observed = observable;
            observable.CollectionChanged += OnItemsCollectionChanged;
        }
        RebuildPages();
    }

    /// <summary>列表内容变了：重新取一遍条目，合并到下一帧再重建页面。</summary>
    private void OnItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        _items.Clear();
        IEnumerable? source = ItemsSource;
        if (source is not null)
        {
            foreach (object entry in source)
                if (entry is LauncherItem item) _items.Add(item);
        }

        if (_rebuildQueued) return;
        _rebuildQueued = true;
        // Several collection changes in one frame share a single queued rebuild. The item list is
        // refreshed on every change, so the rebuild sees the latest contents.
        Dispatcher.Dispatch(() =>
        {
            _rebuildQueued = false;
            RebuildPages();
        });
    }

    /// <summary>按每页容量把条目切成若干页，每页一个换行布局，并重置圆点和当前页。</summary>
    private void RebuildPages()
    {
        // Rebuilding clears and refills the pages, so a re-entrant call during that work is
        // ignored.
        if (_rebuilding) return;
        // Until the first size allocation there is no page width or capacity. OnSizeAllocated
        // builds the pages once both are known.
        if (_pageWidth <= 0 || _capacity <= 0) return;

        _rebuilding = true;
        try
        {
            _pages.Clear();
            for (int start = 0; start < _items.Count; start += _capacity)
            {
                List<LauncherItem> slice = _items.GetRange(start, Math.Min(_capacity, _items.Count - start));
                var page = new FlexLayout
                {
                    Wrap = FlexWrap.Wrap,
                    Direction = FlexDirection.Column,
                    JustifyContent = FlexJustify.Center,
                    AlignItems = FlexAlignItems.Start,
                    AlignContent = FlexAlignContent.Start,
                    WidthRequest = _pageWidth,
                    HeightRequest = _pageHeight,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                };
                // Each page sizes its tiles as they are created from the template, using the
                // current tile width.
                page.ChildAdded += OnTileChildAdded;
                BindableLayout.SetItemTemplate(page, _tileTemplate);
                BindableLayout.SetItemsSource(page, slice);
                _pages.Add(page);
            }
        }
        finally
        {
            _rebuilding = false;
        }

        Dots.Count = _pages.Count;
        Dots.Position = 0;
        Dots.IsVisible = _pages.Count > 1;
        // Pages are new after a rebuild, so the pager and dots both return to the first page.
        if (_pages.Count > 0) Pager.Position = 0;
    }

    private void OnPagePositionChanged(object? sender, PositionChangedEventArgs e)
    {
        // The position is kept inside the current page range, and stays 0 when there are no pages.
        Dots.Position = Math.Clamp(e.CurrentPosition, 0, Math.Max(0, _pages.Count - 1));
    }

    /// <summary>新加入的图标立即套用当前尺寸。</summary>
    private void OnTileChildAdded(object? sender, ElementEventArgs e)
    {
        if (e.Element is View view) ApplyTileSize(view, _tileWidth);
    }

    /// <summary>尺寸变化时更新图标大小；分页模式下必要时重建页面。</summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        if (double.IsNaN(width) || width <= 0 || double.IsNaN(height) || height <= 0) return;

        double usableWidth = width - Padding.HorizontalThickness;
        double usableHeight = height - Padding.VerticalThickness;
        if (usableWidth <= 0 || usableHeight <= 0) return;

        if (!_pagedMode)
        {
            // 桌面/网页：单页，图标尺寸随窗口宽度变化。
            double scrolled = LauncherMetrics.TileFor(usableWidth);
            // Changes under one pixel are ignored so small layout jitters don't resize every tile.
            if (Math.Abs(scrolled - _tileWidth) < 1) return;   // 只有真变了才动
            _tileWidth = scrolled;
            foreach (IView child in WrapFlex.Children)
                if (child is View v) ApplyTileSize(v, _tileWidth);
            return;
        }

        // 分页：先把圆点占的高度让出来，再算网格。
        double pageHeight = Math.Max(0, usableHeight - DotsHeight);
        (int cols, int rows, double tile) = ComputeGrid(usableWidth, pageHeight);
        bool changed = Math.Abs(tile - _tileWidth) >= 1 || Math.Abs(usableWidth - _pageWidth) >= 1
            || Math.Abs(pageHeight - _pageHeight) >= 1;

        _tileWidth = tile;
        _pageWidth = usableWidth;
        _pageHeight = pageHeight;
        _capacity = cols * rows;

        // The page count the current capacity needs. For example, 10 items with capacity 8 need 2
        // pages, and an empty list needs 0.
        int wanted = _items.Count == 0 ? 0 : Math.Max(1, (int)Math.Ceiling(_items.Count / (double)_capacity));
        // Pages are rebuilt when the sizes move by a pixel or more, or when the page count no
        // longer fits the items.
        if (changed || _pages.Count != wanted) RebuildPages();
    }

    /// <summary>
    /// 算一页放几行几列、每个图标要摆多大。
    /// 行数限定在三到六行；一行放不下图标和名称时缩小图标。
    /// </summary>
    private static (int cols, int rows, double tile) ComputeGrid(double width, double height)
    {
        int cols = LauncherMetrics.SpanFor(width);
        double tile = LauncherMetrics.TileFor(width);

        // Rows come from the height a tile plus its name row needs, clamped to 3 to 6. For
        // example, height 600 with tile 100 gives floor(600/146) = 4 rows. Height 400 gives 2,
        // which is clamped to 3.
        int rows = (int)Math.Floor(height / (tile + NameRowExtra));
        rows = Math.Clamp(rows, 3, 6);

        // 按行数均分高度：名称行保住，图标缩进去，最小 56
        double rowSpan = Math.Floor(height / rows);
        double tileByHeight = rowSpan - NameRowExtra;
        // The tile shrinks only when the even row split leaves less than the width-based size, and
        // never below 56. For example, height 400 with 3 rows gives a row span of 133, so the tile
        // is 133 - 46 = 87. Height 600 with 4 rows gives 104, so the tile stays at 100.
        if (tileByHeight < tile) tile = Math.Max(LauncherMetrics.MinTile, tileByHeight);
        return (cols, rows, tile);
    }

    /// <summary>
    /// 按图标尺寸调整模板里的网格宽度和首行高度、图标框、图像或表情大小以及名称字号。
    /// </summary>
    private static void ApplyTileSize(View tile, double size)
    {
        // Only Grid-rooted tiles with a positive size are adjusted.
        if (size <= 0 || tile is not Grid grid) return;

        grid.WidthRequest = size;
        if (grid.RowDefinitions.Count > 0)
            grid.RowDefinitions[0].Height = new GridLength(size);

        if (grid.Children.Count > 0 && grid.Children[0] is Frame frame)
        {
            frame.WidthRequest = size;
            frame.HeightRequest = size;
            // For size 84 this gives a corner of 28, an image of 52, an emoji of 44 and a name
            // size of 12, which match the template's defaults.
            frame.CornerRadius = (float)Math.Round(size * 0.33);

            // 图像和表情随图标框缩放。
            if (frame.Content is Grid inner)
            {
                double glyph = Math.Round(size * 0.62);
                double fallback = Math.Round(size * 0.52);
                foreach (IView child in inner.Children)
                {
                    if (child is Image image) { image.WidthRequest = glyph; image.HeightRequest = glyph; }
                    else if (child is Label label) label.FontSize = fallback;
                }
            }
        }

        if (grid.Children.Count > 1)
        {
            // 名称字号随尺寸缩放，最小 10.5
            var title = (grid.Children[1] as Label) ?? (grid.Children[1] as Border)?.Content as Label;
            if (title is not null)
                title.FontSize = Math.Max(10.5, Math.Round(size * 0.145));
        }
    }

    #endregion
}
