using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

public partial class PrivacyConsentPage : ContentPage
{
    public PrivacyConsentPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        // 拒绝按钮使用温和的灰色文字，避免真的变成按钮容易被小孩误点
        DisagreeBtn.TextColor = Color.FromArgb("#78909C");
    }

    /// <summary>
    /// Returning true consumes the back key, so the page stays until a choice is made.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // 不允许物理返回键跳过隐私选择
        return true;
    }

    private async void OnOpenPolicy(object sender, TappedEventArgs e)
    {
        await Navigation.PushAsync(new PrivacyPolicyPage());
    }

    private async void OnOpenSdk(object sender, TappedEventArgs e)
    {
        await Navigation.PushAsync(new ThirdPartySdkPage());
    }

    private async void OnAgree(object sender, EventArgs e)
    {
        // Disabled before recording consent so a second tap cannot run Agree and replace the root
        // page twice; it is never re-enabled because the page is discarded.
        AgreeBtn.IsEnabled = false;
        PrivacyConsent.Agree();
        DiagLog.Append("nav.log", "[隐私] 已同意隐私政策 v1.0");
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // With no window open there is nowhere to show the start screen, so nothing is
            // replaced.
            if (Application.Current?.Windows.Count > 0)
                Application.Current.Windows[0].Page = new SplashPage();
        });
    }

    private async void OnDisagree(object sender, EventArgs e)
    {
        var confirm = await DisplayAlert(
            "不同意隐私政策", 
            "不同意的话，我们无法开始运行——因为不读取本地设置就没办法控制时长和过滤应用。\n\n点击「退出」将关闭应用，我们不会收集或保存任何信息。",
            "退出", "再看看条款");
        
        if (!confirm)
            return;
        
        // If the kiosk exit throws, Quit is tried instead; its own failure is swallowed.
        try
        {
            await ServiceProvider.Get<IKioskService>().ExitAppAsync();
        }
        catch
        {
            // 兜底：若上面退出失败，直接 Quit，保证确实关闭应用
            try { Application.Current?.Quit(); } catch { }
        }
    }
}
