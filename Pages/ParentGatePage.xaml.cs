using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

public partial class ParentGatePage : ContentPage
{
    private readonly ParentGateViewModel _vm;
    private bool _dashboardAutoOpened;

    public ParentGatePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new ParentGateViewModel();
        BindingContext = _vm;
        _vm.Success += OnSuccess;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Init runs before HasPin is read, so the check below sees the current PIN state each time
        // the page appears.
        _vm.Init();
        // With no PIN set, the gate is skipped and the settings open at once.
        if (!_vm.HasPin)
        {
            // The push that showed this page reports it appearing again after the dashboard is on
            // top; that opens no second dashboard. Coming back from it returns to the desktop.
            if (_dashboardAutoOpened)
            {
                if (Navigation.NavigationStack[^1] == this)
                {
                    _dashboardAutoOpened = false;
                    _ = Navigation.PopAsync();
                }
                return;
            }
            _dashboardAutoOpened = true;
            NavigateToDashboard();
        }
        else
        {
            _dashboardAutoOpened = false;
        }
    }

    private void OnSubmit(object? sender, EventArgs e)
    {
        // A right PIN raises Success, whose handler opens the dashboard (once).
        _vm.TrySubmit();
    }

    private async void OnBackToHome(object? sender, EventArgs e)
    {
        // Popping this page returns to the children's desktop that pushed it.
        await Navigation.PopAsync();
    }

    private async Task NavigateToDashboard() =>
        await Navigation.PushAsync(new ParentDashboardPage());

    private async void OnSuccess(object? sender, EventArgs e) =>
        await NavigateToDashboard();
}
