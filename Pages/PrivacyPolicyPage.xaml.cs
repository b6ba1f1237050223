using System;
using KidsSafeDesktop.Models;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.Pages
{
    public partial class PrivacyPolicyPage : ContentPage
    {
        public PrivacyPolicyPage()
        {
            InitializeComponent();
            // Hides the system bar since the page draws its own header and back button.
            NavigationPage.SetHasNavigationBar(this, false);
            // The template must be set before the items source, because BindableLayout builds each
            // section card from the template at the moment the items are assigned.
            BindableLayout.SetItemTemplate(SectionHost, (DataTemplate)Resources["SectionCard"]);
            BindableLayout.SetItemsSource(SectionHost, ComplianceContent.PolicySections);
        }

        private async void OnBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void OnOpenSdk(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ThirdPartySdkPage());
        }
    }
}
