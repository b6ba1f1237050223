using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

public partial class DepressionPage : ContentPage
{
    private static readonly TimeSpan LoadTimeout = TimeSpan.FromSeconds(12);

    private bool _loaded;
    private int _loadToken;
    private bool _succeeded;
    private string _homeUrl = string.Empty;

    public DepressionPage()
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

        // Lockout is checked on every appearance, before the one-time load guard, so returning to
        // this page while locked out still redirects.
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut)
            _ = GoLockoutAsync();

        // The document loads only once per page instance; retries go through OnRetry instead.
        if (_loaded) return;
        _loaded = true;

        await NavFx.AfterTransitionAsync(120);   // 等页切换动画走完再重型操作，进入更跟手
        await LoadDocAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async Task LoadDocAsync()
    {
        // Each load takes a new token; every await below and the watchdog compare against it, so a
        // stale load from an earlier retry can neither set the source nor show an error over a
        // newer attempt.
        int token = ++_loadToken;
        _succeeded = false;
        ErrorPanel.IsVisible = false;
        DocView.IsVisible = true;
        LoadingMask.IsVisible = true;

        try
        {
            // 后台线程解压，不卡界面
            _homeUrl = await Task.Run(() => DepressionAssets.EnsureExtractedAsync());
            if (token != _loadToken) return;

            await WaitForHandlerAsync();   // 等 WebView2 真实创建完，DocView.Source 才生效
            if (token != _loadToken) return;
            DocView.Source = new UrlWebViewSource { Url = _homeUrl };

            StartWatchdog(token);          // 兜底：再也不会无限转圈
        }
        catch (Exception e)
        {
            ShowError(token, "读取安装包里的页面文件失败。" + e.GetType().Name);
        }
    }

    // WebView2 在 Handler 挂上之前的 Source 不会生效
    private async Task WaitForHandlerAsync()
    {
        // Waits at most 60 × 50 ms = 3 s for the handler, then sets the source anyway; a source
        // that does not take effect is caught by the watchdog.
        for (int i = 0; i < 60 && DocView.Handler == null; i++)
            await Task.Delay(50);
    }

    /// <summary>
    /// Fire-and-forget: after 12 seconds it shows the error only if this is still the current load
    /// and no successful navigation has arrived.
    /// </summary>
    private async void StartWatchdog(int token)
    {
        await Task.Delay(LoadTimeout);
        if (token != _loadToken || _succeeded) return;
        // The 12 in this message must be changed together with LoadTimeout.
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
            // Uses the current token, so a failed navigation always replaces whatever is showing,
            // including after a successful load.
            ShowError(_loadToken, $"系统网页组件返回了 {e.Result}，可能是组件的用户数据目录不可写。");
            return;
        }

        // Setting this before the watchdog fires keeps the timeout error from covering a page that
        // loaded.
        _succeeded = true;
        LoadingMask.IsVisible = false;
        ErrorPanel.IsVisible = false;
        DocView.IsVisible = true;
        _ = ForceScrollToTopAsync();
    }

    // WebView2 有时保留上一次滚动位置；重复注入确保进入时总停在页首
    private async Task ForceScrollToTopAsync()
    {
        try { DocView.Eval("window.__dpReset && window.__dpReset();"); } catch { }
        // Repeated at growing delays up to about 5.6 s after navigation, because a single early
        // scroll can be undone once the page finishes laying out.
        foreach (int delay in new[] { 0, 120, 350, 800, 1500, 2600 })
        {
            if (delay > 0) await Task.Delay(delay);
            try
            {
                DocView.Eval("window.scrollTo(0,0);document.documentElement.scrollTop=0;document.body.scrollTop=0;");
            }
            catch { }
        }
    }

    private void OnNavigating(object? sender, WebNavigatingEventArgs e)
    {
        // Empty URLs are left to the web view and not treated as external links.
        if (string.IsNullOrEmpty(e.Url))
            return;

        // 拨号：交给系统的"电话"应用，不在网页里打开
        if (e.Url.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
        {
            // Cancelling keeps tel: out of the web view; only the system handler sees it.
            e.Cancel = true;
            _ = DialAsync(e.Url);
            return;
        }

        // 内部跳转（首页↔文档页）一律放行
        if (e.Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ||
            e.Url.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
            return;

        // #锚点 页内跳转
        if (e.Url.StartsWith('#'))
            return;

        // 其它外链：交给系统浏览器打开
        e.Cancel = true;
        _ = OpenExternalAsync(e.Url);
    }

    // tel: 不是网页。交给系统的"电话"应用。
    private async Task DialAsync(string telUrl)
    {
        try { await Launcher.Default.TryOpenAsync(telUrl); }
        catch { /* 没有可处理 tel: 的程序就什么也不做 */ }
    }

    private async Task OpenExternalAsync(string url)
    {
        try
        {
            await Browser.Default.OpenAsync(url);
        }
        catch
        {
            // 打开失败时不做任何事；这里绝不能再让页面跳转走到网页组件里。
        }
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        if (DocView.CanGoBack)
        {
            DocView.GoBack();                       // 文档页内先回到首页
        }
        else
        {
            await Navigation.PopAsync();            // 首页则返回上一页
        }
    }

    private void OnTop(object? sender, EventArgs e)
    {
        try { DocView.Eval("window.scrollTo({top:0,behavior:'smooth'});"); } catch { }
    }

    // 求助：切换到网页里 data 标签页，再回到页首
    private void OnHelp(object? sender, EventArgs e)
    {
        // Does nothing when the page has no such tab button.
        try { DocView.Eval("var b=document.querySelector('.tab-btn[data-view=\"data\"]');if(b){b.click();}"); } catch { }
        ScrollTopAfterSwitchAsync();
    }

    private async Task ScrollTopAfterSwitchAsync()
    {
        foreach (int delay in new[] { 80, 240, 500 })
        {
            await Task.Delay(delay);
            try { DocView.Eval("window.scrollTo(0,0);"); } catch { }
        }
    }

    private void OnRetry(object? sender, EventArgs e)
    {
        _ = LoadDocAsync();
    }

    private void ConfigurePlatformWebView()
    {
        DocView.HandlerChanged += (_, _) =>
        {
        };
    }

    private async void OnLimitReached(object? sender, EventArgs e)
    {
        await GoLockoutAsync();
    }

    private async Task GoLockoutAsync()
    {
        // Avoids stacking a second lockout page when both the appearing check and the LimitReached
        // event fire.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
