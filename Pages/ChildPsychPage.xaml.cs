using System;
using System.Diagnostics.CodeAnalysis;
using KidsSafeDesktop.Helpers;

namespace KidsSafeDesktop.Pages;

public partial class ChildPsychPage : ContentPage
{
    private bool _loaded;
    private int _loadToken;
    private bool _succeeded;
    private string _homeUrl = string.Empty;

    // 本地文件应该瞬间就好；12 秒内没回应，就按加载失败处理。
    private static readonly TimeSpan LoadTimeout = TimeSpan.FromSeconds(12);

    public ChildPsychPage()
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
        ServiceProvider.Get<KidsSafeDesktop.Services.IScreenTimeService>().LimitReached += OnLimitReached;
        if (ServiceProvider.Get<KidsSafeDesktop.Services.IScreenTimeService>().IsLockedOut) _ = GoLockoutAsync();
        if (_loaded) return;
        _loaded = true;
        await NavFx.AfterTransitionAsync();
        await LoadDocAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<KidsSafeDesktop.Services.IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    // ------------------------------------------------------------------
    // 加载
    // ------------------------------------------------------------------
    private async Task LoadDocAsync()
    {
        var token = ++_loadToken;   // 重试时作废上一轮的看门狗
        _succeeded = false;
        ErrorPanel.IsVisible = false;
        DocView.IsVisible = true;
        LoadingMask.IsVisible = true;

        try
        {
            // 文件解压走后台线程；Source 和看门狗必须回到 UI 线程操作
            // （WebViewSource 在其他线程无法创建）。
            _homeUrl = await Task.Run(() => ChildPsychAssets.EnsureExtractedAsync());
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
        // 页面刚切换就绪时 Handler 可能还没建好；赋 Source 太早会被静默丢弃。
        for (var i = 0; i < 60 && DocView.Handler is null; i++)
            await Task.Delay(50);
    }

    private async void StartWatchdog(int token)
    {
        await Task.Delay(LoadTimeout);
        if (token != _loadToken || _succeeded) return;
        ShowError(token, "网页在 " + (int)LoadTimeout.TotalSeconds +
                         " 秒内没有回应。可能是系统的网页组件（WebView2）没有启动起来。");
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
        if (e.Result == WebNavigationResult.Success)
        {
            _succeeded = true;
            LoadingMask.IsVisible = false;
            ErrorPanel.IsVisible = false;
            DocView.IsVisible = true;
            _ = ForceScrollToTopAsync();
        }
        else
        {
            // 常见于组件的用户数据目录不可写（比如装在 Program Files 而没有传
            // 用户数据文件夹）——这一点看门狗帮不上忙，必须在这里报出来。
            ShowError(_loadToken, "系统网页组件返回了 " + e.Result +
                                  "，可能是组件的用户数据目录不可写。");
        }
    }


    // ------------------------------------------------------------------
    // 回顶：三条路径，都要能把网页顶回最上方。
    // 每次新加载后强制顶一次，再用 compose.css 的自动回顶兜内部跳转。
    // ------------------------------------------------------------------
    private async Task ForceScrollToTopAsync()
    {
        // WebView2 布局定型可能晚于 Navigated，分几拍顶，别只顶一次。
        foreach (var wait in new[] { 0, 120, 350, 800, 1500 })
        {
            if (wait > 0) await Task.Delay(wait);
            try
            {
                DocView.Eval(
                    "window.scrollTo(0,0);" +
                    "document.documentElement.scrollTop=0;" +
                    "document.body.scrollTop=0;");
            }
            catch { }
        }
    }

    // ------------------------------------------------------------------
    // 拦截链接：站内 anchor / 文件 / about 交给 WebView，外链用系统浏览器打开。
    // ------------------------------------------------------------------
    private void OnNavigating(object? sender, WebNavigatingEventArgs e)
    {
        var url = e.Url ?? string.Empty;
        if (string.IsNullOrEmpty(url) ||
            url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ||
            url.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
            return;

        if (url.StartsWith('#')) return;   // 站内目录跳转

        e.Cancel = true;
        _ = OpenExternalAsync(url);
    }

    private async Task OpenExternalAsync(string url)
    {
        try { await Browser.Default.OpenAsync(url); }
        catch { /* 没有浏览器可打开 */ }
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        if (DocView.CanGoBack) DocView.GoBack();
        else await Navigation.PopAsync();
    }

    private void OnTop(object? sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(_homeUrl)) return;
        try { DocView.Eval("window.scrollTo({top:0,behavior:'smooth'});"); }
        catch { }
    }

    private void OnReload(object? sender, EventArgs e)
    {
        if (ErrorPanel.IsVisible)
        {
            _ = LoadDocAsync();   // 上一次根本没加载成功，不能 Reload
            return;
        }
        try { DocView.Reload(); }
        catch { _ = LoadDocAsync(); }
    }

    private void OnRetry(object? sender, EventArgs e) => _ = LoadDocAsync();

    // ------------------------------------------------------------------
    // 平台定制
    // ------------------------------------------------------------------
    [SuppressMessage("Interoperability", "CA1416:跨平台兼容性", Justification = "各分支按平台编译")]
    private void ConfigurePlatformWebView()
    {
#if WINDOWS
        DocView.HandlerChanged += (_, _) => { /* WinUI3 WebView2 在 MAUI Windows 上自动 SyncPreferredTheme */ };
#endif
    }

    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();
    private async Task GoLockoutAsync()
    {
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
