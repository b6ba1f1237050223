using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.Pages;

public partial class LockoutPage : ContentPage
{
    public LockoutPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
    }

    /// <summary>
    /// Returning true consumes the hardware back press, so the child cannot leave this page by
    /// going back.
    /// </summary>
    protected override bool OnBackButtonPressed() => true; // block back

    private async void OnParentEnter(object? sender, EventArgs e)
    {
        await Navigation.PushAsync(new ParentGatePage());
    }
}
