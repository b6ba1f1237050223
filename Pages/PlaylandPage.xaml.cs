using KidsSafeDesktop.Helpers;

namespace KidsSafeDesktop.Pages;

public partial class PlaylandPage : ContentPage
{
    readonly string _gameFile;
    bool _loaded;

    // 本页懒解压得到的 Playland 首页 URL；首页 index.html 直接用它
    string _homeUrl = string.Empty;

    public PlaylandPage(string gameFile = "index.html", string title = "🎮 小游戏")
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _gameFile = gameFile;
        TitleLabel.Text = title;
        GameView.Navigating += OnNavigating;
        GameView.Navigated += OnNavigated;
        ConfigurePlatformWebView();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // 首次出现时先把内置游戏包解到本地，再加载游戏页
        if (_loaded) return;
        // The flag is set before the await, so a second OnAppearing during extraction does not
        // start it again. If extraction throws, the page never retries.
        _loaded = true;

        LoadingMask.IsVisible = true;
        try
        {
            // Extraction runs off the UI thread; the returned home URL is the base for every game
            // path.
            _homeUrl = await Task.Run(() => PlaylandAssets.EnsureExtractedAsync());

            GameView.Source = new UrlWebViewSource { Url = ResolveUrl(_gameFile) };
        }
        catch (Exception ex)
        {
            await DisplayAlert("出错了", ex.Message, "好");
        }
        finally
        {
            // The mask is hidden even when extraction fails.
            LoadingMask.IsVisible = false;
        }
    }

    /// <summary>
    /// 把游戏文件名解析成完整 URL：空值或 index.html 用首页，
    /// 其余相对路径拼到首页 URL 的父目录上。
    /// </summary>
    string ResolveUrl(string gameFile)
    {
        if (string.IsNullOrEmpty(gameFile) || gameFile == "index.html")
            return _homeUrl;

        // 相对路径：拼到首页 URL 的父目录上
        var slash = _homeUrl.LastIndexOf('/');
        // For example, a home URL ending ".../playland/index.html" with "snake.html" gives
        // ".../playland/snake.html". With no slash, the home page is used.
        if (slash >= 0)
            return _homeUrl[..(slash + 1)] + gameFile;

        return _homeUrl;
    }

    async void OnBack(object? sender, EventArgs e)
    {
        // 游戏内跳转过则先回退，否则关闭本页
        if (GameView.CanGoBack)
            GameView.GoBack();
        else
            await Navigation.PopAsync();
    }

    void OnReload(object? sender, EventArgs e)
        => GameView.Reload();

    void OnNavigating(object? sender, WebNavigatingEventArgs e)
    {
        // 小游戏内全走 file://，外链交系统浏览器，避免离开儿童沙盒
        if (e.Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            return;
        // Cancel first so the WebView never leaves local files; the browser opens without waiting.
        e.Cancel = true;
        _ = OpenExternalAsync(e.Url);
    }

    async Task OpenExternalAsync(string url)
    {
        // Failures to open the browser are ignored, so the page stays usable.
        try { await Browser.Default.OpenAsync(url); } catch { }
    }

    /// <summary>页面加载完成后补一次护眼层</summary>
    void OnNavigated(object? sender, WebNavigatedEventArgs e)
        => EyeCare.Refresh();

    void ConfigurePlatformWebView()
    {
        GameView.HandlerChanged += (_, _) => { };
    }

    protected override bool OnBackButtonPressed()
    {
        if (GameView.CanGoBack)
        {
            GameView.GoBack();
            return true;
        }
        // Always returns true, so the system back press is always consumed here.
        Navigation.PopAsync();
        return true;
    }
}
