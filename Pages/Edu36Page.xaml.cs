using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Services;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.Pages;

[XamlCompilation(XamlCompilationOptions.Skip)]
public partial class Edu36Page : ContentPage
{
    private bool _loaded;
    private int _loadToken;
    private bool _succeeded;
    private string _homeUrl = string.Empty;
    private static readonly TimeSpan LoadTimeout = TimeSpan.FromSeconds(12);

    public Edu36Page()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        DocView.Navigating += OnNavigating;
        DocView.Navigated += OnNavigated;
        ConfigurePlatformWebView();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut) _ = GoLockoutAsync();
        // The document loads once per page instance; later loads come only from the retry button.
        if (_loaded) return;
        _loaded = true;
        // 原因：页面推一进来就创建并加载 WebView，正赶上滑入过渡，
        //       会把进场动画弄得一卡一卡。先让过渡演完，再去加载/解压。
        await NavFx.AfterTransitionAsync(120);
        await LoadDocAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Unsubscribed while hidden so a page lower in the stack never pushes the lockout itself.
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async Task LoadDocAsync()
    {
        // Each load takes a new token; any await that returns after a newer load has started sees
        // a mismatch and stops, so a slow earlier attempt never overwrites a retry.
        var token = ++_loadToken;
        _succeeded = false;
        ErrorPanel.IsVisible = false;
        DocView.IsVisible = true;
        LoadingMask.IsVisible = true;

        try
        {
            // Extraction runs off the UI thread so the loading overlay stays responsive.
            _homeUrl = await Task.Run(() => Edu36Assets.EnsureExtractedAsync());
            if (token != _loadToken) return;

            await WaitForHandlerAsync();
            if (token != _loadToken) return;

            DocView.Source = new UrlWebViewSource { Url = _homeUrl };
            StartWatchdog(token);
        }
        catch (Exception ex)
        {
            ShowError(token, "读取安装包里的页面文件失败。" + ex.GetType().Name);
        }
    }

    private async Task WaitForHandlerAsync()
    {
        // Polls at most 60 times at 50 ms, about 3 seconds, then sets the source anyway; the
        // watchdog covers a handler that never appears.
        for (int i = 0; i < 60 && DocView.Handler is null; i++)
            await Task.Delay(50);
    }

    /// <summary>
    /// 保险机制：WebView 在这台机器上会静默失败（本机为 WebView2：
    /// Navigated 永远不触发、Handler 是 null、componentStatus=9 反反复复）。
    /// 12 秒内既没 Navigated 成功、也没出错 → 说要重试。
    /// </summary>
    private async void StartWatchdog(int token)
    {
        await Task.Delay(LoadTimeout);
        // Fires only if this same load is still current and no successful Navigated arrived within
        // the 12 seconds.
        if (token != _loadToken || _succeeded) return;
        ShowError(token, "网页在 12 秒内没有回应。可能是系统的网页组件（WebView2）没有启动起来。");
    }

    private void ShowError(int token, string detail)
    {
        if (token != _loadToken) return;
        LoadingMask.IsVisible = false;
        DocView.IsVisible = false;
        ErrorDetail.Text = "内容就在安装包里，不需要联网。\n" + detail;
        ErrorPanel.IsVisible = true;
    }

    private void OnNavigated(object? sender, WebNavigatedEventArgs e)
    {
        if (e.Result == WebNavigationResult.Cancel)
            return;
        if (e.Result != WebNavigationResult.Success)
        {
            // Uses the current token, so a failure is always shown against the latest load.
            ShowError(_loadToken, $"系统网页组件返回了 {e.Result}，可能是组件的用户数据目录不可写。");
            return;
        }

        _succeeded = true;
        LoadingMask.IsVisible = false;
        ErrorPanel.IsVisible = false;
        DocView.IsVisible = true;

        // 原因：WebView 的滚动位置会带到下一次 file:// 导航——
        //       上一次停在最底下，这次进来就空白了（a.html 曾因此「没有条目」）。
        //       每次载入完立刻拉回顶部。
        _ = ForceScrollToTopAsync();
    }

    /// <summary>
    /// 分几次拉回顶部。
    /// </summary>
    private async Task ForceScrollToTopAsync()
    {
        foreach (var ms in new[] { 0, 120, 350, 800, 1500, 2600 })
        {
            // The waits add up, so the scroll is sent at about 0, 120, 470, 1270, 2770 and 5370 ms
            // after success, covering late layout of the page.
            if (ms > 0) await Task.Delay(ms);
            try { DocView.Eval("window.scrollTo(0,0);document.documentElement.scrollTop=0;document.body.scrollTop=0;"); }
            catch { /* 组件还没就绪，下一次再来 */ }
        }
    }

    /// <summary>外链（http/https）用系统浏览器打开，不在课本里乱跳。</summary>
    private void OnNavigating(object? sender, WebNavigatingEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Url)) return;
        if (e.Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return;
        if (e.Url.StartsWith("about:", StringComparison.OrdinalIgnoreCase)) return;
        if (e.Url.StartsWith('#')) return;

        e.Cancel = true;
        _ = OpenExternalAsync(e.Url);
    }

    private async Task OpenExternalAsync(string url)
    {
        try
        {
            await Browser.Default.OpenAsync(url);
        }
        catch
        {
            /* 打不开外部浏览器就算了，课本内容仍可用 */
        }
    }

    private async void OnBack(object sender, EventArgs e)
    {
        // Web history is walked back first; the page is popped only when there is nothing left to
        // go back to.
        if (DocView.CanGoBack)
        {
            DocView.GoBack();
        }
        else
        {
            await Navigation.PopAsync();
        }
    }

    private void OnTop(object sender, EventArgs e)
    {
        try
        {
            DocView.Eval("window.scrollTo({top:0,behavior:'smooth'});");
        }
        catch
        {
            /* 页面还没就绪就点了，忽略 */
        }
    }

    private void OnRetry(object sender, EventArgs e)
    {
        _ = LoadDocAsync();
    }

    private void ConfigurePlatformWebView()
    {
        DocView.HandlerChanged += (_, __) => { };
    }

    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // Guards against stacking a second lockout page when both the appearing check and the
        // event fire.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
