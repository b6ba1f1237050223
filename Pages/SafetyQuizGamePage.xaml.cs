using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SafetyQuizGamePage : ContentPage
{
    private readonly SafetyQuizGameViewModel _vm;

    public SafetyQuizGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new SafetyQuizGameViewModel();
        BindingContext = _vm;
        _vm.Start();
    }

    private void OnOptionTapped(object sender, EventArgs e)
    {
        // Option frames live in a DataTemplate, so the tapped frame's BindingContext is its
        // SafetyOption; taps from anything else are ignored.
        if (sender is View view && view.BindingContext is SafetyOption option)
        {
            // Once the right answer is shown, further taps are dropped so the result and Next
            // button stay put; wrong answers may be retried.
            if (_vm.IsCorrect)
                return;
            _vm.Submit(option);
        }
    }

    private void OnNext(object sender, EventArgs e) => _vm.Next();

    private void OnSpeak(object sender, EventArgs e) => _vm.SpeakQuestion();

    private async void OnReplay(object sender, EventArgs e) => _vm.Replay();

    private async void OnBack(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Subscribed on appear and removed on disappear so a hidden page never reacts to the
        // limit.
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
        // The limit may already have passed before the event was hooked, so check the current
        // state too.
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
        // Guard against pushing a second lockout page when both the check and the event fire.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
