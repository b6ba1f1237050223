using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using KidsSafeDesktop.ViewModels;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

// 拼图配对
public partial class MatchingGamePage : ContentPage
{
    private readonly MatchingGameViewModel _vm;

    public MatchingGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new MatchingGameViewModel();
        BindingContext = _vm;
        _vm.Start();
    }

    private async void OnCardTapped(object sender, EventArgs e)
    {
        // The tapped Border's BindingContext is the MemoryCard from the grid template.
        if (sender is View view && view.BindingContext is MemoryCard card)
            await _vm.OnCardTapped(card);
    }

    private async void OnReplay(object sender, EventArgs e)
    {
        _vm.Replay();
    }

    private async void OnBack(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Subscribed on appear and removed on disappear, so the handler only runs while this page
        // is shown and a popped page is not kept alive by the service.
        ServiceProvider.Get<KidsSafeDesktop.Services.IScreenTimeService>().LimitReached += OnLimitReached;
        if (ServiceProvider.Get<KidsSafeDesktop.Services.IScreenTimeService>().IsLockedOut) GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<KidsSafeDesktop.Services.IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object sender, EventArgs e) => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // The lockout can be requested both by LimitReached and by the IsLockedOut check on
        // appearing; this check keeps a second LockoutPage from being pushed on top.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
