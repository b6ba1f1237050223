using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 成长指南。
///
/// 指南随安装包分发，打开时先解压到本地，再让 WebView 直接导航到解压出来的首页。
/// </summary>
public partial class ParentGuidePage : ContentPage
{
    private bool _loaded;
    private int  _loadToken;            // 每次重新加载自增，过期的加载回调直接丢弃
    private bool _succeeded;            // 至少成功导航过一次

    // 12 秒仍未 Navigated = WebView2 运行时没有响应，显示错误提示。
    private static readonly TimeSpan LoadTimeout = TimeSpan.FromSeconds(12);

    private void ConfigurePlatformWebView()
    {
        GuideView.HandlerChanged += (_, _) => { };
    }

    public ParentGuidePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);

        GuideView.Navigating += OnNavigating;
        GuideView.Navigated  += OnNavigated;

        ConfigurePlatformWebView();
    }

    private string _homeUrl = string.Empty;     // 解压出来的指南首页地址

    // ── 生命周期 ─────────────────────────────────────────────────────────
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Subscribed on every appearance and removed in OnDisappearing, so the handler is never
        // attached twice.
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;

        // 已经到了限制时间：直接进锁屏
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut)
            _ = GoLockoutAsync();

        // Set before the await, so a second OnAppearing during loading does not start a parallel
        // load.
        if (_loaded) return;                    // 一次 Page 实例只读一次
        _loaded = true;

        // 先等页面切换动画结束，再解压并导航。
        await NavFx.AfterTransitionAsync(120);
        await LoadGuideAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    // ── 装载指南 ─────────────────────────────────────────────────────────
    private async Task LoadGuideAsync()
    {
        // Each load takes a new token; any later await or watchdog that sees a different token
        // belongs to a superseded load and must drop its result, so a retry is never overwritten
        // by an older attempt.
        int token = ++_loadToken;
        _succeeded = false;

        ErrorPanel.IsVisible = false;
        GuideView.IsVisible  = true;
        LoadingMask.IsVisible = true;

        try
        {
            // 解压放到后台线程，解压完在主线程拿到首页地址。
            _homeUrl = await Task.Run(() => ParentGuideAssets.EnsureExtractedAsync());
            // Checked after each await, because the user can press retry or refresh while
            // extraction or the handler wait is still running.
            if (token != _loadToken) return;

            // Setting Source before the WebView has a handler can be lost; this wait is capped at
            // 60 × 50 ms, about 3 seconds, and then continues anyway.
            await WaitForHandlerAsync();
            if (token != _loadToken) return;

            GuideView.Source = new UrlWebViewSource { Url = _homeUrl };
            // Only the current token can show the timeout error; a successful Navigated sets
            // _succeeded and silences it.
            StartWatchdog(token);
        }
        catch (Exception ex)
        {
            ShowError(token, $"读取安装包里的指南文件失败。{ex.GetType().Name}");
        }
    }

    private async Task WaitForHandlerAsync()
    {
        // Handler 一般在显示之前就已经建好；写一个短等待兜底（最多约 3 秒）。
        for (int i = 0; i < 60 && GuideView.Handler == null; i++)
            await Task.Delay(50);
    }

    /// <summary>12 秒看门狗：期间没有成功导航就显示错误。</summary>
    private async void StartWatchdog(int token)
    {
        await Task.Delay(LoadTimeout);
        if (token != _loadToken || _succeeded) return;
        ShowError(token, "网页在 12 秒内没有回应。可能是系统的网页组件（WebView2）没有启动起来。");
    }

    private void ShowError(int token, string detail)
    {
        if (token != _loadToken) return;
        LoadingMask.IsVisible = false;
        GuideView.IsVisible   = false;
        ErrorDetail.Text      = $"内容就在安装包里，不需要联网。\n{detail}";
        ErrorPanel.IsVisible  = true;
    }

    private void OnNavigated(object? sender, WebNavigatedEventArgs e)
    {
        if (e.Result == WebNavigationResult.Cancel)
            return;
        if (e.Result != WebNavigationResult.Success)
        {
            // Uses the current token, so a failed navigation always shows the error even if it
            // came from a link inside the guide.
            ShowError(_loadToken, $"系统网页组件返回了 {e.Result}，可能是组件的用户数据目录不可写。");
            return;
        }
        _succeeded = true;
        LoadingMask.IsVisible = false;
        ErrorPanel.IsVisible  = false;
        GuideView.IsVisible   = true;

        // 导航完成后在几个时间点强行回顶，覆盖首屏与延迟渲染。
        ForceScrollToTopAsync();
    }

    /// <summary>
    /// 分 5 次把页面滚回顶部（0、120、350、800、1500 毫秒）。
    /// </summary>
    private async Task ForceScrollToTopAsync()
    {
        // Runs at 0, 120, 350, 800 and 1500 ms after navigation, about 2.8 s in all, so content
        // that renders late is also pushed back to the top.
        foreach (var delay in new[] { 0, 120, 350, 800, 1500 })
        {
            if (delay > 0) await Task.Delay(delay);
            try
            {
                // Eval can throw if the page is torn down between delays; one failed attempt must
                // not stop the remaining ones.
                GuideView.Eval("window.scrollTo(0,0);document.documentElement.scrollTop=0;document.body.scrollTop=0;");
            }
            catch { }
        }
    }

    // 把指南里出现的任何外链交给默认浏览器，不让 WebView2 在本窗口内打开互联网。
    private void OnNavigating(object? sender, WebNavigatingEventArgs e)
    {
        // Local files and about: pages stay in the view; everything else is cancelled and handed
        // to the system browser.
        if (string.IsNullOrEmpty(e.Url)
            || e.Url.StartsWith("file://",  StringComparison.OrdinalIgnoreCase)
            || e.Url.StartsWith("about:",   StringComparison.OrdinalIgnoreCase))
            return;

        // 站内锚点
        if (e.Url.StartsWith('#')) return;

        e.Cancel = true;
        _ = OpenExternalAsync(e.Url);
    }

    private async Task OpenExternalAsync(string url)
    {
        try { await Browser.Default.OpenAsync(url); } catch { }
    }

    // ── 顶栏动作 ─────────────────────────────────────────────────────────
    private async void OnBack(object sender, EventArgs e)
    {
        if (GuideView.CanGoBack) GuideView.GoBack();
        else await Navigation.PopAsync();
    }

    private void OnTop(object sender, EventArgs e)
    {
        // Does nothing until extraction has produced a home address.
        if (string.IsNullOrEmpty(_homeUrl)) return;
        try { GuideView.Eval("window.scrollTo({top:0,behavior:'smooth'});"); }
        catch { }
    }

    private void OnReload(object sender, EventArgs e)
    {
        // 报错态点刷新直接重试解压 + 装载
        if (ErrorPanel.IsVisible) { _ = LoadGuideAsync(); return; }
        try
        {
            GuideView.Reload();
        }
        catch
        {
            _ = LoadGuideAsync();
        }
    }

    private void OnRetry(object sender, EventArgs e) => _ = LoadGuideAsync();

    // ── 限制时间到 ───────────────────────────────────────────────────────
    private async void OnLimitReached(object? sender, EventArgs e)
    {
        await GoLockoutAsync();
    }

    private async Task GoLockoutAsync()
    {
        // Avoids stacking a second lock page when both the initial check and LimitReached fire.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
