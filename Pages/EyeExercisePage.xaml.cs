using KidsSafeDesktop.ViewModels;
using KidsSafeDesktop.Helpers;

namespace KidsSafeDesktop.Pages;

public partial class EyeExercisePage : ContentPage
{
    private readonly EyeExerciseViewModel _vm;
    private readonly IDispatcherTimer _timer;

    public EyeExercisePage()
    {
        InitializeComponent();
        LearnCheckIn.Attach(this, "眼保健操", "👀", "eye", 1, "做了一次眼保健操");
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new EyeExerciseViewModel();
        BindingContext = _vm;
        _timer = Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(100);
        // Advances the view model by 0.1 seconds per tick, matching the 100 ms interval; change
        // both together.
        _timer.Tick += (_, _) => _vm.Tick(0.1f);
    }
    private void OnToggle(object s, EventArgs e) => _vm.TogglePlay();
    private void OnPrev(object s, EventArgs e) => _vm.Prev();
    private void OnNext(object s, EventArgs e) => _vm.Next();
    private void OnRestart(object s, EventArgs e) => _vm.Restart();
    private async void OnBack(object s, EventArgs e) => await Navigation.PopAsync();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _vm.Start();
        _timer.Start();
        // Subscribed on every appearance and removed in OnDisappearing, so the handler is attached
        // only while the page is shown and never stacks up.
        ServiceProvider.Get<KidsSafeDesktop.Services.IScreenTimeService>().LimitReached += OnLimitReached;
        // Covers a limit already reached before this page appeared, since LimitReached would not
        // fire again.
        if (ServiceProvider.Get<KidsSafeDesktop.Services.IScreenTimeService>().IsLockedOut)
            _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _timer?.Stop();
        ServiceProvider.Get<KidsSafeDesktop.Services.IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? s, EventArgs e) => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // Skips the push when a LockoutPage is already on top, so an event and the appearing check
        // together push only one.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
