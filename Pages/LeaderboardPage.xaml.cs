using KidsSafeDesktop.ViewModels;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.Pages;

public partial class LeaderboardPage : ContentPage
{
    private readonly LeaderboardViewModel _vm;

    public LeaderboardPage()
    {
        InitializeComponent();
        // The header grid in the XAML supplies its own back button, so the system bar is hidden to
        // avoid two.
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new LeaderboardViewModel();
        BindingContext = _vm;
    }

    /// <summary>
    /// Reached only from the XAML back button's Clicked event.
    /// </summary>
    private async void OnBack(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
