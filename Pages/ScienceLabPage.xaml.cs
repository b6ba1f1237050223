using KidsSafeDesktop.Helpers;

namespace KidsSafeDesktop.Pages;

public partial class ScienceLabPage : ContentPage
{
    private bool _loaded;
    private string _homeUrl = string.Empty;

    public ScienceLabPage()
    {
        InitializeComponent();
        LearnCheckIn.Attach(this, "科学实验室", "🚀", "science", 2, "在科学实验室做实验");
        NavigationPage.SetHasNavigationBar(this, false);

        LabView.Navigating += OnNavigating;
        LabView.Navigated  += OnNavigated;
        ConfigurePlatformWebView();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing runs again when returning from a pushed page; the flag keeps extraction and
        // the initial load to the first successful appearance only.
        if (_loaded) return;
        _loaded = true;

        LoadingMask.IsVisible = true;
        LoadingMask.IsRunning = true;
        try
        {
            // Extraction runs off the UI thread so the spinner keeps animating.
            _homeUrl = await Task.Run(() => ScienceLabAssets.EnsureExtractedAsync());
            LabView.Source = new UrlWebViewSource { Url = _homeUrl };
        }
        catch (Exception)
        {
            _loaded = false;
        }
        finally
        {
            LoadingMask.IsVisible = false;
            LoadingMask.IsRunning = false;
        }
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        if (LabView.CanGoBack) LabView.GoBack();
        else await Navigation.PopAsync();
    }

    private void OnReload(object? sender, EventArgs e)
    {
        // Empty until extraction has produced the home URL, so reload does nothing before the
        // first load.
        if (string.IsNullOrEmpty(_homeUrl)) return;
        LabView.Source = new UrlWebViewSource { Url = _homeUrl };
    }

    private void OnNavigating(object? sender, WebNavigatingEventArgs e)
    {
        // Only local lab files load in the embedded view; any other scheme, including http and
        // https, is cancelled here and handed to the system browser.
        if (e.Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return;
        e.Cancel = true;
        _ = OpenExternalAsync(e.Url);
    }

    private async Task OpenExternalAsync(string url)
    {
        try { await Browser.Default.OpenAsync(url); }
        catch { }
    }

    private void OnNavigated(object? sender, WebNavigatedEventArgs e)
        => EyeCare.Refresh();

    private void ConfigurePlatformWebView()
    {
        LabView.HandlerChanged += (_, _) =>
        {
        };
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true always consumes the hardware back press, stepping back in lab history
        // first.
        if (LabView.CanGoBack) { LabView.GoBack(); return true; }
        _ = Navigation.PopAsync();
        return true;
    }
}
