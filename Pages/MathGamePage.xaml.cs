using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

public partial class MathGamePage : ContentPage
{
    private readonly MathGameViewModel _vm;

    public MathGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new MathGameViewModel();
        BindingContext = _vm;
        _vm.Start();
    }

    private async void OnOptionTapped(object? sender, EventArgs e)
    {
        if (sender is View v && v.BindingContext is MathOption opt)
        {
            // Submit runs right after starting the animation, without waiting for it.
            UiFx.Pop(v);
            _vm.Submit(opt);
        }
    }

    private async void OnBack(object? sender, EventArgs e)
        => await Navigation.PopAsync();

    private void OnNext(object? sender, EventArgs e)   => _vm.Next();
    private void OnReplay(object? sender, EventArgs e) => _vm.Replay();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        var svc = ServiceProvider.Get<IScreenTimeService>();
        // Subscribed here and removed in OnDisappearing, so a page hidden under another page never
        // reacts to the limit.
        svc.LimitReached += OnLimitReached;
        // Covers a limit reached while this page was not listening.
        if (svc.IsLockedOut) _ = GoLockoutAsync();
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }
    private async void OnLimitReached(object? s, EventArgs e) => await GoLockoutAsync();
    private async Task GoLockoutAsync()
    {
        // Skips the push when lockout is already on top, since the appearing check and a
        // LimitReached event can both fire.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
