using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.Pages;

public partial class TypingGamePage : ContentPage
{
    private readonly TypingGameViewModel _vm;

    public TypingGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new TypingGameViewModel();
        BindingContext = _vm;
        // The first word is loaded before the page appears.
        _vm.Start();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        InputEntry.Focus();
        // Subscribed here and removed in OnDisappearing so a page that is not showing never pushes
        // the lockout page.
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
        // Covers a limit already reached before this page appeared, since the event will not fire
        // again.
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut) GoLockoutAsync();
    }

    private void OnListen(object? sender, EventArgs e) => _vm.SpeakCurrent();

    private void OnEntryCompleted(object? sender, EventArgs e) => _vm.Submit();

    private void OnSkip(object? sender, EventArgs e) => _vm.Next();

    private void OnReplay(object? sender, EventArgs e)
    {
        _vm.Replay();
        InputEntry.Focus();
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // Guards against stacking a second lockout page when both the appearing check and the
        // LimitReached event fire.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
