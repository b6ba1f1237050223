namespace KidsSafeDesktop.Pages;

using System;





using Microsoft.Maui;

using Microsoft.Maui.ApplicationModel;

using Microsoft.Maui.Controls;

using Microsoft.Maui.Graphics;

using Microsoft.Maui.Layouts;

using KidsSafeDesktop.Models;

/// <summary>

/// 第三方 SDK 清单：列出应用接入的全部 SDK，以及未接入的 SDK 类别。

/// </summary>

public partial class ThirdPartySdkPage : ContentPage

{
    /// <summary>
    /// Builds the SDK list and the not-included category list once, from the static
    /// ComplianceContent data; the page keeps no state of its own.
    /// </summary>
    public ThirdPartySdkPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        // The template must be set before ItemsSource, so that each SdkItem is rendered as an
        // SdkCard from the start.
        BindableLayout.SetItemTemplate(SdkHost, (DataTemplate)Resources["SdkCard"]);
        BindableLayout.SetItemsSource(SdkHost, ComplianceContent.SdkItems);
        BuildNotIncluded();
    }

    private void BuildNotIncluded()
    {
        // Clearing first keeps categories from being added twice if this runs again.
        NotIncludedHost.Clear();
        var crossColor = Color.FromArgb("#C62828");
        var textColor = Color.FromArgb("#455A64");
        foreach (string category in ComplianceContent.NotIncluded)
        {
            var row = new HorizontalStackLayout { Spacing = 6 };
            row.Add(new Label
            {
                Text = "✕",
                FontSize = 12,
                TextColor = crossColor,
                VerticalOptions = LayoutOptions.Start
            });
            row.Add(new Label
            {
                Text = category,
                FontSize = 12.5,
                TextColor = textColor,
                LineBreakMode = LineBreakMode.WordWrap
            });
            NotIncludedHost.Add(row);
        }
    }

    private async void OnBack(object sender, EventArgs e)
    {
        // When this page is the only one on the stack, there is nothing to pop, so the privacy
        // policy is pushed instead.
        if (Navigation.NavigationStack.Count > 1)
            await Navigation.PopAsync();
        else
            await Navigation.PushAsync(new PrivacyPolicyPage());
    }

    private async void OnOpenPolicy(object sender, EventArgs e)
    {
        if (Navigation.NavigationStack.Count > 1)
        {
            var stack = Navigation.NavigationStack;
            // Popping back to an existing policy page avoids piling a second copy onto the stack.
            if (stack[stack.Count - 2] is PrivacyPolicyPage)
            {
                await Navigation.PopAsync();
                return;
            }
        }
        await Navigation.PushAsync(new PrivacyPolicyPage());
    }

    private async void OnOpenSdkPolicy(object sender, EventArgs e)
    {
        // Each card's button inherits its SdkItem as the BindingContext from the template.
        if (sender is not Button button || button.BindingContext is not SdkItem item)
            return;

        // An empty URL or "—" marks an entry that has no policy page to open.
        if (string.IsNullOrWhiteSpace(item.PolicyUrl) || item.PolicyUrl == "—")
        {
            await DisplayAlert("说明", "这一项不是第三方 SDK，由你自己部署和管理，没有官方隐私政策页面。", "知道了");
            return;
        }

        try
        {
            await Launcher.Default.OpenAsync(item.PolicyUrl);
        }
        catch
        {
            await DisplayAlert("无法打开浏览器", "请手动访问：\n\n" + item.PolicyUrl, "好的");
        }
    }
}
