using KidsSafeDesktop.Models;
using KidsSafeDesktop.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Pages;

public partial class DoodleGamePage : ContentPage
{
    private readonly DoodleGameViewModel _vm;
    private DoodleStroke? _current;
    private readonly DoodleDrawable _drawable = new();

    public DoodleGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new DoodleGameViewModel();
        BindingContext = _vm;
        Canvas.Drawable = _drawable;
        UpdateBrushButtons();
    }

    /// <summary>
    /// Each touch-down starts a new stroke and adds it to the drawable at once, so even a single
    /// tap shows as a dot and Undo removes whole strokes.
    /// </summary>
    private void OnDrawStart(object? sender, TouchEventArgs e)
    {
        var p = e.Touches.First();
        // The eraser paints white over earlier strokes rather than deleting them. This matches the
        // canvas's white background.
        var color = _vm.IsEraser ? Colors.White : Color.FromArgb(_vm.SelectedColor);
        // The eraser is twice the selected brush width, for example 44 instead of 22 on the large
        // brush.
        float width = _vm.IsEraser ? _vm.SelectedBrush * 2 : _vm.SelectedBrush;
        _current = new DoodleStroke { Color = color, Width = width };
        _current.Points.Add(new PointF((float)p.X, (float)p.Y));
        _drawable.Strokes.Add(_current);
        Canvas.Invalidate();
    }

    private void OnDrawDrag(object? sender, TouchEventArgs e)
    {
        // Drags that arrive with no stroke started, or after OnDrawEnd has cleared it, are
        // ignored.
        if (_current == null) return;
        var p = e.Touches.First();
        _current.Points.Add(new PointF((float)p.X, (float)p.Y));
        Canvas.Invalidate();
    }

    private void OnDrawEnd(object? sender, TouchEventArgs e)
    {
        _current = null;
    }

    private void OnColorTapped(object? sender, EventArgs e)
    {
        if (sender is View v && v.BindingContext is DoodleColorItem item)
        {
            _vm.SelectColor(item.Hex);
            // Picking a colour leaves eraser mode, so the next stroke uses the new colour instead
            // of white.
            if (_vm.IsEraser) _vm.ToggleEraser();
            UpdateEraserButton();
        }
    }

    private void OnEraser(object? sender, EventArgs e)
    {
        _vm.ToggleEraser();
        UpdateEraserButton();
    }

    private void OnBrushS(object? sender, EventArgs e) { _vm.SelectBrush(6); UpdateBrushButtons(); }
    private void OnBrushM(object? sender, EventArgs e) { _vm.SelectBrush(12); UpdateBrushButtons(); }
    private void OnBrushL(object? sender, EventArgs e) { _vm.SelectBrush(22); UpdateBrushButtons(); }
    private void OnBrushXL(object? sender, EventArgs e) { _vm.SelectBrush(36); UpdateBrushButtons(); }

    private void OnUndo(object? sender, EventArgs e)
    {
        if (_drawable.Strokes.Count > 0)
        {
            _drawable.Strokes.RemoveAt(_drawable.Strokes.Count - 1);
            Canvas.Invalidate();
        }
    }

    private void OnClear(object? sender, EventArgs e)
    {
        _drawable.Strokes.Clear();
        Canvas.Invalidate();
    }

    private void UpdateEraserButton()
    {
        BtnEraser.BackgroundColor = _vm.IsEraser ? Color.FromArgb("#AB47BC") : Colors.White;
        BtnEraser.TextColor = _vm.IsEraser ? Colors.White : Color.FromArgb("#AB47BC");
    }

    private void UpdateBrushButtons()
    {
        // These sizes must match the values passed in OnBrushS to OnBrushXL, or no button will
        // appear selected.
        var buttons = new[] {
            (BtnBrushS, 6), (BtnBrushM, 12), (BtnBrushL, 22), (BtnBrushXL, 36)
        };
        foreach (var (btn, size) in buttons)
        {
            bool on = _vm.SelectedBrush == size;
            btn.BackgroundColor = on ? Color.FromArgb("#AB47BC") : Colors.White;
            btn.TextColor = on ? Colors.White : Color.FromArgb("#AB47BC");
        }
        UpdateEraserButton();
    }

    private async void OnSave(object? sender, EventArgs e)
    {
        try
        {
            if (!Screenshot.Default.IsCaptureSupported)
            {
                await DisplayAlert("提示", "当前设备暂不支持保存截图。", "好的");
                return;
            }
            // This captures the whole screen, not only the canvas, so the toolbar is part of the
            // saved image.
            var result = await Screenshot.Default.CaptureAsync();
            string folder = Path.Combine(FileSystem.AppDataDirectory, "Drawings");
            Directory.CreateDirectory(folder);
            // The file name has one-second resolution, so two saves in the same second write to
            // the same path.
            string path = Path.Combine(folder, $"doodle_{DateTime.Now:yyyyMMdd_HHmmss}.png");
            using (var file = File.Create(path))
            {
                await result.CopyToAsync(file, ScreenshotFormat.Png, 100);
            }

            ServiceProvider.Get<Services.ISoundService>().PlayCorrect();
            await DisplayAlert("保存成功", $"你的画作已经保存好啦！", "好的");
            await RewardForDoodleAsync();
        }
        catch (Exception ex)
        {
            await DisplayAlert("保存失败", ex.Message, "好的");
        }
    }

    private bool _rewarded;

    private async Task RewardForDoodleAsync()
    {
        // The reward is offered at most once until the callback passed below resets the flag.
        if (_rewarded) return;
        _rewarded = true;

        var game = GameCatalog.All.First(g => g.Type == GameType.Doodle);
        await Helpers.RewardWatcher.ShowForGameAsync(this, game, 3,
            "完成并保存了一幅画", "你把脑子里的画面变成了看得见的东西，这叫创作。画画没有标准答案，怎么画都对。", () => { _rewarded = false; return Task.CompletedTask; });
    }

    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The handler is attached on appearing and detached on disappearing, so only the visible
        // page reacts to the limit.
        ServiceProvider.Get<Services.IScreenTimeService>().LimitReached += OnLimitReached;
        if (ServiceProvider.Get<Services.IScreenTimeService>().IsLockedOut) _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<Services.IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // This check keeps a second lockout page from being pushed when both the event and
        // OnAppearing trigger.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
