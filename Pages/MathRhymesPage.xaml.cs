using KidsSafeDesktop.Models;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

public partial class MathRhymesPage : ContentPage
{
    private readonly MathRhymesViewModel _vm;

    public MathRhymesPage()
    {
        InitializeComponent();
        Helpers.LearnCheckIn.Attach(this, "口诀乐园", "📚", "rhyme", 2, "在口诀乐园里念口诀");
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new MathRhymesViewModel();
        BindingContext = _vm;
    }

    async void OnTopicTapped(object? sender, EventArgs e)
    {
        // Ignores taps whose sender is not a view bound to a RhymeTopic.
        if (sender is not View v || v.BindingContext is not RhymeTopic topic) return;
        await Helpers.NavFx.PushAfterPressAsync(Navigation, v,
            () => new MathRhymeDetailPage(topic), 60, 90);
    }

    async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Subscribes on every appearance and unsubscribes in OnDisappearing, so the handler is
        // attached only while this page is visible and never twice.
        ServiceProvider.Get<Services.IScreenTimeService>().LimitReached += OnLimitReached;
        if (ServiceProvider.Get<Services.IScreenTimeService>().IsLockedOut)
            _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<Services.IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    async void OnLimitReached(object? s, EventArgs e) => await GoLockoutAsync();

    async Task GoLockoutAsync()
    {
        // Skips the push when a lockout page is already on top, so repeated LimitReached events or
        // an appearing page that is already locked out do not stack several lockout pages.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
