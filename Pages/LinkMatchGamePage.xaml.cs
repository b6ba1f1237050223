using System.ComponentModel;
using System.Globalization;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 连连看：方块按视图模型的行列摆在棋盘上，点两块相同的、能用不超过两个拐角的线连起来就消掉；
/// 连线由 LinkPathDrawable 画在棋盘上方。
/// </summary>
public partial class LinkMatchGamePage : ContentPage
{
    private readonly LinkMatchGameViewModel _vm;
    private readonly LinkPathDrawable _drawable = new();
    // Board size last laid out, so the rows and columns are rebuilt only when a new game changes it.
    private int _laidRows, _laidCols, _laidCell;

    public LinkMatchGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new LinkMatchGameViewModel();
        BindingContext = _vm;
        PathCanvas.Drawable = _drawable;
        _vm.PropertyChanged += OnVmPropertyChanged;
        _vm.Start();
        LayoutBoard();
    }

    /// <summary>
    /// Sizes the board to the view model's grid plus the empty ring round it: (Rows + 2) x (Cols + 2)
    /// cells of CellSize, the same cells the path points are given in.
    /// </summary>
    private void LayoutBoard()
    {
        int rows = _vm.Rows + 2, cols = _vm.Cols + 2, cell = _vm.CellSize;
        if (rows == _laidRows && cols == _laidCols && cell == _laidCell) return;
        (_laidRows, _laidCols, _laidCell) = (rows, cols, cell);

        Board.RowDefinitions.Clear();
        Board.ColumnDefinitions.Clear();
        for (int r = 0; r < rows; r++) Board.RowDefinitions.Add(new RowDefinition(new GridLength(cell)));
        for (int c = 0; c < cols; c++) Board.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(cell)));
        BoardHost.WidthRequest = cols * cell;
        BoardHost.HeightRequest = rows * cell;
        _drawable.Cell = cell;
        PathCanvas.Invalidate();
    }

    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(LinkMatchGameViewModel.PathPoints))
        {
            _drawable.Points = _vm.PathPoints;
            PathCanvas.Invalidate();
        }
        else if (e.PropertyName == nameof(LinkMatchGameViewModel.Finished) && !_vm.Finished)
        {
            // A new game started from elsewhere (the reward page's replay) may have a new size.
            LayoutBoard();
        }
    }

    private async void OnTileTapped(object? sender, TappedEventArgs e)
    {
        // The tapped Border's BindingContext is its LinkTile from the board template.
        if (sender is BindableObject { BindingContext: LinkTile tile })
            await _vm.OnTileTapped(tile);
    }

    private void OnHint(object? sender, EventArgs e) => _vm.ShowHint();

    private void OnShuffle(object? sender, EventArgs e) => _vm.Shuffle();

    private void OnReplay(object? sender, EventArgs e)
    {
        _vm.Replay();
        LayoutBoard();
    }

    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Subscribed on appear and removed on disappear, so only the page on screen reacts to the
        // limit.
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut) _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // Both the appearing check and the event can ask; a LockoutPage already on top is enough.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}

/// <summary>
/// Caption under a link tile, from its picture's file name ("ll_bee.png" → "蜜蜂"), so the pairs can
/// be told apart by name as well as by picture.
/// </summary>
public class LinkTileNameConverter : IValueConverter
{
    private static readonly Dictionary<string, string> Names = new()
    {
        ["butterfly"] = "蝴蝶", ["bee"] = "蜜蜂", ["ladybug"] = "瓢虫", ["snail"] = "蜗牛",
        ["caterpillar"] = "毛毛虫", ["spider"] = "蜘蛛", ["dragonfly"] = "蜻蜓", ["beetle"] = "甲虫",
    };

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var file = value as string ?? string.Empty;
        var key = Path.GetFileNameWithoutExtension(file);
        if (key.StartsWith("ll_", StringComparison.Ordinal)) key = key[3..];
        return Names.TryGetValue(key, out var name) ? name : key;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
