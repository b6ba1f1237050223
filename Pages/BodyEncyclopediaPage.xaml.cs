using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using System.Linq;
using Microsoft.Maui.Graphics;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 身体百科页面：上方分类标签条，下方选部位、边看边听讲解。
/// </summary>
public partial class BodyEncyclopediaPage : ContentPage
{
    private readonly BodyEncyclopediaViewModel _vm;
    private readonly List<Button> _catButtons = new();

    private static readonly Color ChipBg = Color.FromArgb("#FFE0B2");
    private static readonly Color ChipBgSel = Color.FromArgb("#EF6C00");
    private static readonly Color ChipText = Color.FromArgb("#E65100");
    private static readonly Color ChipTextSel = Colors.White;

    public BodyEncyclopediaPage()
    {
        InitializeComponent();
        LearnCheckIn.Attach(this, "身体百科", "🧍", "body", 2, "在身体百科里认识身体");
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new BodyEncyclopediaViewModel();
        BindingContext = _vm;

        BuildChips();
    }

    private void BuildChips()
    {
        // Clearing both lists keeps the chips in the layout and in _catButtons in step if this is
        // called again.
        CategoryStack.Children.Clear();
        _catButtons.Clear();
        foreach (var cat in _vm.Categories)
        {
            var btn = new Button
            {
                Text = cat,
                TextColor = ChipText,
                BackgroundColor = ChipBg,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                CornerRadius = 20,
                Padding = new Thickness(16, 8),
                BorderWidth = 0,
                CommandParameter = cat,
            };
            btn.Clicked += OnCategoryTapped;
            CategoryStack.Children.Add(btn);
            _catButtons.Add(btn);
        }
        // Colours the already-selected category as soon as the chips are built, before any tap.
        UpdateChipUI();
    }

    private void UpdateChipUI()
    {
        foreach (var btn in _catButtons)
        {
            // A chip is matched to the selection by the category text held in CommandParameter, so
            // two categories with the same text would both show as selected.
            var isSelected = btn.CommandParameter as string == _vm.SelectedCategory;
            btn.BackgroundColor = isSelected ? ChipBgSel : ChipBg;
            btn.TextColor = isSelected ? ChipTextSel : ChipText;
        }
    }

    private void OnCategoryTapped(object? sender, EventArgs e)
    {
        if (sender is Button btn && btn.CommandParameter is string cat)
        {
            _vm.SelectedCategory = cat;
            UpdateChipUI();
        }
    }

    private void OnPartTapped(object? sender, EventArgs e)
    {
        // Each card's BindingContext is its BodyPart from the template; other taps are ignored.
        if ((sender as View)?.BindingContext is BodyPart part)
            _vm.SelectPart(part);
    }

    private void OnSpeak(object? sender, EventArgs e) => _vm.SpeakCurrent();

    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();

    // ---------- 防沉迷：用时耗尽即锁 ----------
    protected override void OnAppearing()
    {
        base.OnAppearing();
        var time = ServiceProvider.Get<IScreenTimeService>();
        time.LimitReached += OnLimitReached;
        // The limit may have run out while this page was away, and the event will not fire again,
        // so the current state is checked directly.
        if (time.IsLockedOut) { _ = GoLockoutAsync(); }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Unsubscribing on disappearing keeps a page that is covered or popped from also reacting
        // to the limit; OnAppearing subscribes again when it returns.
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

    private async System.Threading.Tasks.Task GoLockoutAsync()
    {
        // Lockout can be triggered both here on appearing and by LimitReached; skipping when
        // LockoutPage is already on top keeps a second lock screen from being pushed.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
