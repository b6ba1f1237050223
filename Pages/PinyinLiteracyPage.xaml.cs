using System;
using System.Linq;
using Microsoft.Maui.Controls;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Pages;

public partial class PinyinLiteracyPage : ContentPage
{
    private readonly PinyinLiteracyViewModel _vm;

    public PinyinLiteracyPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new PinyinLiteracyViewModel();
        BindingContext = _vm;
        _vm.Start();
    }

    private void OnOptionClicked(object? sender, EventArgs e)
    {
        if (sender is Button btn && btn.CommandParameter is ChoiceOption option)
        {
            // Once an answer is correct, further taps are dropped until Next() runs, so a second
            // click cannot re-score or queue another advance.
            if (_vm.IsCorrect) return;          // 答对后、切换下一题前忽略新点击
            bool correct = _vm.Submit(option);
            if (correct)
            {
                // The 500 ms pause keeps the right-answer feedback visible; returning false fires
                // the timer once. A wrong answer does not advance.
                Microsoft.Maui.Controls.Device.StartTimer(TimeSpan.FromMilliseconds(500), () => { _vm.Next(); return false; });
            }
        }
    }

    private async void OnReplay(object? sender, EventArgs e) => _vm.Replay();

    private void OnSpeak(object? sender, EventArgs e) => _vm.SpeakCurrent();

    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
        // Covers returning to this page after the limit already passed, when no new event will
        // arrive.
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut) _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Unsubscribe so a hidden page does not react to the limit.
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

    private async System.Threading.Tasks.Task GoLockoutAsync()
    {
        // LimitReached and OnAppearing can both fire, so skip pushing when LockoutPage is already
        // on top.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
