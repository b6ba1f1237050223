using KidsSafeDesktop.ViewModels;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

public partial class SudokuGamePage : ContentPage
{
    private readonly SudokuGameViewModel _vm;

    public SudokuGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new SudokuGameViewModel();
        BindingContext = _vm;
        _vm.Start();
    }

    private async void OnBack(object sender, EventArgs e) => await Navigation.PopAsync();

    private void OnCellTapped(object sender, EventArgs e)
    {
        if (sender is View v && v.BindingContext is SudokuCell c)
        {
            _vm.SelectCell(c);
        }
    }

    private void OnNumber(object sender, EventArgs e)
    {
        // Digit comes from the button's CommandParameter; a non-numeric value is ignored.
        if (sender is Button b && int.TryParse(b.CommandParameter?.ToString(), out var n))
        {
            _vm.Input(n);
        }
    }

    private void OnErase(object sender, EventArgs e) => _vm.Erase();
    private void OnNew(object sender, EventArgs e) => _vm.Start();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
        // Checked on every appearance as well as by event, so a limit reached while this page was
        // hidden still leads to the lockout screen.
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut) _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Unsubscribes so a page that is not showing neither handles limit events nor stays
        // referenced by the service.
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // Skips the push when the lockout page is already on top, so a repeated limit event or
        // appearance cannot stack a second one.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
