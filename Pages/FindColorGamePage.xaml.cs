using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;
using System.Threading.Tasks;

namespace KidsSafeDesktop.Pages;

public partial class FindColorGamePage : ContentPage
{
    /// <summary>
    /// Only this page holds the view model; it is created and started in the constructor, so a
    /// pushed page begins a round before it appears.
    /// </summary>
    private readonly FindColorGameViewModel _vm;

    public FindColorGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new FindColorGameViewModel();
        BindingContext = _vm;
        _vm.Start();
    }

    private void OnOptionTapped(object? sender, EventArgs e)
    {
        if (sender is not View v || v.BindingContext is not ColorOption option) return;
        // Ignores taps while the correct answer is showing, so a second tap during the 500 ms
        // pause cannot submit again or queue another Next.
        if (_vm.IsCorrect) return;
        if (_vm.Submit(option))
        {
            // 答对后停 0.5s 再切下一题，让孩子看到绿色反馈
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                _vm.Next();
                return false;
            });
        }
    }

    private void OnSpeak(object? sender, EventArgs e) => _vm.SpeakTarget();

    private async void OnReplay(object? sender, EventArgs e)
    {
        _vm.Replay();
    }

    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Unsubscribed in OnDisappearing, so only the visible page reacts; the IsLockedOut check
        // covers a limit reached while it was hidden.
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut)
            _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // Both the event and OnAppearing can call this, so skip if the lock screen is already on
        // top.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
