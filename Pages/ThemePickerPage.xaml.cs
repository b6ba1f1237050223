namespace KidsSafeDesktop.Pages;

using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Threading.Tasks;
using KidsSafeDesktop.Services;

/// <summary>
/// 主题皮肤选择页 —— 3 张皮肤卡，点击卡片即换肤 + 整页背景改变。
/// </summary>
public partial class ThemePickerPage : ContentPage
{
    public ThemePickerPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Init runs on every appearance, before reading CurrentTheme, so the outline and tick show
        // the stored theme.
        ThemeService.Instance.Init();
        RefreshSelection();
    }

    private void RefreshSelection()
    {
        var id = ThemeService.Instance.CurrentTheme.Id;
        // Only the card matching the current id gets a coloured outline and tick; an unknown id
        // leaves all three plain.
        CardSunshine.Stroke = id == "sunshine" ? Color.FromArgb("#FB8C00") : Colors.Transparent;
        CardSky.Stroke      = id == "sky"      ? Color.FromArgb("#0288D1") : Colors.Transparent;
        CardRainbow.Stroke  = id == "rainbow"  ? Color.FromArgb("#8E24AA") : Colors.Transparent;
        CheckSunshine.IsVisible = id == "sunshine";
        CheckSky.IsVisible      = id == "sky";
        CheckRainbow.IsVisible  = id == "rainbow";
    }

    /// <summary>点卡片换肤。CommandParameter 绑定 CommandParameter="sunshine|sky|rainbow"。</summary>
    private async void OnCardTapped(object? sender, TappedEventArgs e)
    {
        // The card ids come from each card's CommandParameter in the XAML and must match the ids
        // compared in RefreshSelection.
        var id = e.Parameter?.ToString();
        if (string.IsNullOrEmpty(id)) return;

        ThemeService.Instance.SetTheme(id);
        ServiceProvider.Get<KidsSafeDesktop.Services.ISoundService>().PlayCorrect();
        RefreshSelection();
        // 停顿一下让用户能看到切换效果
        await Task.Delay(450);
        // Pop only when this page sits above another; if it is the navigation root, popping would
        // fail, so the page just stays open.
        if (Navigation.NavigationStack.Count > 1)
            await Navigation.PopAsync();
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
