using KidsSafeDesktop.ViewModels;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.Pages;

[Microsoft.Maui.Controls.Xaml.XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class HappyLiteracyPage : ContentPage
{
	private readonly HappyLiteracyViewModel _vm;

    public HappyLiteracyPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new HappyLiteracyViewModel();
        BindingContext = _vm;
        _vm.Start();
    }

    /// <summary>
    /// 选项点击：提交后若正确，0.5 秒后切换下一题。
    /// </summary>
    private void OnOptionClicked(object sender, EventArgs e)
    {
        if (sender is not Button btn || btn.CommandParameter is not Models.ChoiceOption option) return;
        // Once the answer is correct, further taps are ignored until Next runs, so a double tap
        // cannot queue two advances.
        if (_vm.IsCorrect) return;
        var ok = _vm.Submit(option);
        if (ok)
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                _vm.Next();
                // Returning false makes the timer fire once.
                return false;
            });
        }
    }

    /// <summary>
    /// 再玩一次按钮。
    /// </summary>
    private async void OnReplay(object sender, EventArgs e)
    {
        _vm.Replay();
    }

    /// <summary>
    /// 播放当前题目文本（再听一次）。
    /// </summary>
    private void OnSpeak(object sender, EventArgs e)
    {
        _vm.SpeakCurrent();
    }

    /// <summary>
    /// 返回按钮。
    /// </summary>
    private async void OnBack(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    /// <summary>
    /// 页面出现时订阅限时事件。
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Subscribes on every appearance and unsubscribes in OnDisappearing, so the handler is
        // never attached twice after returning from another page.
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
        // Checked after subscribing so a limit reached while this page was hidden still sends the
        // child to the lock page.
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut)
        {
            _ = GoLockoutAsync();
        }
    }

    /// <summary>
    /// 页面消失时取消订阅。
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    /// <summary>
    /// 限时到：跳转锁定页。
    /// </summary>
    private async void OnLimitReached(object sender, EventArgs e) => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // Guards against stacking a second lock page when both the OnAppearing check and the
        // LimitReached event fire for the same lockout.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
