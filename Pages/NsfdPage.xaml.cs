using Microsoft.Maui.Controls;
using KidsSafeDesktop.Helpers;

namespace KidsSafeDesktop.Pages;

public partial class NsfdPage : ContentPage
{
    private bool _loaded;
    private string _homeUrl = string.Empty;

    public NsfdPage()
    {
        InitializeComponent();
        LearnCheckIn.Attach(this, "语音训练", "🗣️", "nsfd", 2, "做了一次语音训练");
        NavigationPage.SetHasNavigationBar(this, false);
        NsfdView.Navigating += OnNavigating;
        NsfdView.Navigated += OnNavigated;
        ConfigurePlatformWebView();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The flag is set before the first await, so appearing again during or after a successful
        // extraction never unpacks or reloads the activity a second time.
        if (_loaded) return;
        _loaded = true;

        LoadingMask.IsVisible = true;
        LoadingMask.IsRunning = true;
        try
        {
            // Extraction runs on a worker thread so the spinner keeps animating.
            _homeUrl = await Task.Run(() => NsfdAssets.EnsureExtractedAsync());
            NsfdView.Source = new UrlWebViewSource { Url = _homeUrl };
        }
        catch (System.Exception)
        {
            // Extraction failed; allow the next appearance to try again.
            _loaded = false;
        }
        finally
        {
            // Runs even if extraction throws, so the spinner never stays up.
            LoadingMask.IsVisible = false;
            LoadingMask.IsRunning = false;
        }
    }

    private async void OnBack(object? sender, System.EventArgs e)
    {
        if (NsfdView.CanGoBack) NsfdView.GoBack();
        else await Navigation.PopAsync();
    }

    private void OnHome(object? sender, System.EventArgs e)
    {
        // Until extraction finishes, the home address is empty and Home does nothing.
        if (string.IsNullOrEmpty(_homeUrl))
            return;
        NsfdView.Source = new UrlWebViewSource { Url = _homeUrl };
    }

    /// <summary>
    /// 除本地资源(file://)外的链接一律取消,改由系统浏览器打开。
    /// </summary>
    private void OnNavigating(object? sender, WebNavigatingEventArgs e)
    {
        var url = e.Url;
        if (url.StartsWith("file://", System.StringComparison.OrdinalIgnoreCase))
            return;
        // Any non-file link is stopped here and handed to the system browser instead.
        e.Cancel = true;
        _ = OpenExternalAsync(url);
    }

    private async Task OpenExternalAsync(string url)
    {
        try { await Browser.Default.OpenAsync(url); } catch { /* 无法打开浏览器则静默忽略 */ }
    }

    private void OnNavigated(object? sender, WebNavigatedEventArgs e)
    {
        EyeCare.Refresh();
    }

    private void ConfigurePlatformWebView()
    {
        NsfdView.HandlerChanged += (_, _) => { };
    }

    protected override bool OnBackButtonPressed()
    {
        // Steps back through the activity's own history first and leaves the page only when there
        // is none.
        if (NsfdView.CanGoBack)
        {
            NsfdView.GoBack();
            return true;
        }
        Navigation.PopAsync();
        return true;
    }
}
