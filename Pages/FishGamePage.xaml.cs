using System.Linq;
using KidsSafeDesktop.ViewModels;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Pages;

public partial class FishGamePage : ContentPage
{
    private readonly FishGameViewModel _vm;
    private readonly IDispatcherTimer _timer;
    private readonly FishDrawable _drawable = new();

    public FishGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new FishGameViewModel();
        BindingContext = _vm;
        Canvas.Drawable = _drawable;
        _drawable.Vm = _vm;
        _timer = Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(33);
        _timer.Tick += OnTick;
    }

    private void OnTick(object? sender, EventArgs e)
    {
        // Once the game is over the model stops advancing and the last frame stays on screen.
        if (_vm.GameOver) return;
        // Size is re-read every tick so the play area follows window resizes.
        _vm.Width = (float)Canvas.Width;
        _vm.Height = (float)Canvas.Height;
        // The step is fixed at 33 ms to match the interval, not the real elapsed time.
        _vm.Update(0.033f);
        Canvas.Invalidate();
    }

    private void OnPointer(object? sender, TouchEventArgs e)
    {
        // Only the first touch point steers the fish.
        var p = e.Touches.First();
        _vm.OnPointer(new PointF((float)p.X, (float)p.Y));
    }

    private async void OnReplay(object? sender, EventArgs e) => _vm.Replay();

    private async void OnBack(object? sender, EventArgs e) =>
        await Navigation.PopAsync();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _vm.Width = (float)Canvas.Width;
        _vm.Height = (float)Canvas.Height;
        _vm.Start();
        _timer.Start();
        var screen = ServiceProvider.Get<IScreenTimeService>();
        screen.LimitReached += OnLimitReached;
        // Checked after subscribing, so a limit reached before the page appeared still locks out.
        if (screen.IsLockedOut) _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // The timer and subscription are stopped here, so a hidden page neither ticks nor
        // navigates.
        _timer?.Stop();
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e) =>
        await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // Skips the push if lockout is already on top, so repeated events never stack lockout
        // pages.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
