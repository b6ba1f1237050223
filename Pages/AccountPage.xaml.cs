using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;
namespace KidsSafeDesktop.Pages;

public partial class AccountPage : ContentPage
{
    private readonly AccountPageViewModel _vm;

    public AccountPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new AccountPageViewModel();
        BindingContext = _vm;
        // The handler is never removed, so the account service keeps this page and its view model
        // alive after the page is popped; each new page adds another subscriber.
        ServiceProvider.Get<IAccountService>().Changed += (_, _) => _vm.Refresh();
    }

    void OnAvatarPick(object? sender, EventArgs e)
    {
        // Each avatar cell's BindingContext is its emoji string from Avatars.
        if (sender is View v && v.BindingContext is string a)
        {
            _vm.Avatar = a;
            ServiceProvider.Get<ISoundService>().PlayClick();
        }
    }

    async void OnSaveProfile(object? sender, EventArgs e)
    {
        await _vm.SaveProfileAsync();
        ServiceProvider.Get<ISoundService>().PlayCorrect();
    }

    async void OnConnect(object? sender, EventArgs e)
    {
        await _vm.ConnectAsync();
        // Connect leaves the page offline when it fails, so the success sound plays only once a
        // connection has actually been made.
        if (!_vm.IsOffline) ServiceProvider.Get<ISoundService>().PlayCorrect();
    }

    async void OnDisconnect(object? sender, EventArgs e) => await _vm.DisconnectAsync();

    async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();
}
