namespace KidsSafeDesktop.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ListenGamePage : ContentPage
{
    private readonly ViewModels.ListenGameViewModel _vm;

    public ListenGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new ViewModels.ListenGameViewModel();
        BindingContext = _vm;
        _vm.Start();
    }

    private void OnOptionTapped(object sender, EventArgs e)
    {
        if (sender is View v && v.BindingContext is ViewModels.ListenOption opt)
        {
            // Once the current question is answered correctly, further taps are ignored so a
            // double tap cannot score twice or queue a second advance.
            if (_vm.IsCorrect) return;
            if (_vm.Submit(opt))
            {
                // The half-second delay leaves the correct feedback on screen before the next
                // question replaces it; the timer runs once because the callback returns false.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    _vm.Next();
                    return false;
                });
            }
        }
    }

    private void OnSpeak(object sender, EventArgs e) => _vm.SpeakCurrent();

    private async void OnReplay(object sender, EventArgs e) => _vm.Replay();

    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Subscribes on every appearance and unsubscribes on disappearance, so a hidden page never
        // reacts to the limit.
        ServiceProvider.Get<Services.IScreenTimeService>().LimitReached += OnLimitReached;
        if (ServiceProvider.Get<Services.IScreenTimeService>().IsLockedOut)
            _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<Services.IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // Skips the push when the lock screen is already on top, so the limit event and the
        // lockout check in OnAppearing cannot stack two lock pages.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
