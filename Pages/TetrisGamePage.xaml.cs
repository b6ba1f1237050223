using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

public partial class TetrisGamePage : ContentPage
{
    private readonly TetrisGameViewModel _vm = new();
    private readonly TetrisDrawable _drawable = new();
    private readonly IDispatcherTimer _timer;

    public TetrisGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);

        BindingContext = _vm;
        _drawable.Vm = _vm;
        Canvas.Drawable = _drawable;

        _timer = Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(33);
        _timer.Tick += OnTick;
    }

    private void OnTick(object? sender, EventArgs e)
    {
        // The 0.033-second step matches the 33 ms interval; a tick that runs late still advances
        // by the same fixed amount.
        _vm.Update(0.033f);
        Canvas.Invalidate();
    }

    private void OnLeft(object? sender, EventArgs e)
    {
        _vm.MoveLeft();
        Canvas.Invalidate();
    }

    private void OnRight(object? sender, EventArgs e)
    {
        _vm.MoveRight();
        Canvas.Invalidate();
    }

    private void OnRotate(object? sender, EventArgs e)
    {
        _vm.Rotate();
        Canvas.Invalidate();
    }

    private void OnHardDrop(object? sender, EventArgs e)
    {
        _vm.HardDrop();
        Canvas.Invalidate();
    }

    private void OnReplay(object? sender, EventArgs e)
    {
        _vm.Replay();
        Canvas.Invalidate();
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Start runs on every appearance, including a return from the lockout page.
        _vm.Start();
        Canvas.Invalidate();
        _timer.Start();
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
        // Checked after subscribing so a limit reached while the page was hidden still locks out
        // on return.
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut)
            _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _timer?.Stop();
        // Unsubscribing here keeps a hidden page from pushing a lockout over whatever page is now
        // showing.
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e)
    {
        await GoLockoutAsync();
    }

    private async Task GoLockoutAsync()
    {
        // Both the LimitReached event and the IsLockedOut check in OnAppearing can call this, so
        // it skips the push when a LockoutPage is already on top.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
