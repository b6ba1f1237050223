using Microsoft.Maui.Graphics;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 打地鼠游戏页（GraphicsView 渲染，按 tap 坐标命中）
///
/// <para>进度显示（得分 + 剩余秒数）+ 终局 modal（分数 / 再玩 / 回主页）。</para>
/// </summary>
public partial class WhackMoleGamePage : ContentPage
{
    private readonly WhackMoleGameViewModel _vm;
    private readonly WhackMoleDrawable _drawable = new();
    private readonly IDispatcherTimer _timer;

    public WhackMoleGamePage()
    {
        InitializeComponent();
        // 隐藏导航栏
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new WhackMoleGameViewModel();
        BindingContext = _vm;
        Canvas.Drawable = _drawable;
        _drawable.Vm = _vm;
        _timer = Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(33); // ~30fps
        _timer.Tick += OnTick;
    }

    private void OnTick(object? sender, EventArgs e)
    {
        // The timer keeps ticking after the game ends, so this early return freezes the board and
        // leaves the final frame on screen.
        if (_vm.GameOver) return;
        // Size is refreshed every tick because Canvas.Width and Height may still be unset or
        // changed since OnAppearing.
        _vm.SetSize((float)Canvas.Width, (float)Canvas.Height);
        // Each tick advances the game by a fixed 0.033 s that matches the 33 ms interval, not by
        // the measured elapsed time.
        _vm.Update(0.033f);
        Canvas.Invalidate();
    }

    private void OnPointer(object? sender, TouchEventArgs e)
    {
        // Start and drag both route here, so dragging across holes counts as repeated taps; only
        // the first touch point is used.
        var p = e.Touches.First();
        _vm.OnTap(new PointF((float)p.X, (float)p.Y));
    }

    private async void OnReplay(object? sender, EventArgs e) => _vm.Replay();
    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _vm.SetSize((float)Canvas.Width, (float)Canvas.Height);
        _vm.Start();
        _timer.Start();
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
        // If the limit was hit before this page appeared, the event already fired, so the lockout
        // state is checked directly.
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut) _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _timer?.Stop();
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }
    private async void OnLimitReached(object? sender, EventArgs? e) => await GoLockoutAsync();
    private async Task GoLockoutAsync()
    {
        // Guards against pushing a second LockoutPage when both the event and the appearing check
        // fire.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
