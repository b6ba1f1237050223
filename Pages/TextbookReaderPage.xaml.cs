using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 翻课本界面。一页一页的图片。
/// </summary>
public partial class TextbookReaderPage : ContentPage
{
    private readonly Textbook _book;
    private readonly ITextbookService _service;
    private int _page = 1;
    private int _requestId;
    private bool _suppressSlider;
    private bool _zoom;

    public TextbookReaderPage(Textbook book)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _book = book;

        _service = ServiceProvider.Get<ITextbookService>();

        TitleLabel.Text = book.Title;
        PageSlider.Maximum = Math.Max(1, book.Pages);
        UpdateChrome();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Only the first appearance loads; returning to this page keeps the image already shown.
        if (PageImage.Source == null) _ = ShowPageAsync(_page);
    }

    // ------------------------------------------------------------ 翻页

    private async Task ShowPageAsync(int page)
    {
        // Clamps to 1..Pages; with zero pages the upper bound is still 1, so page 1 is requested.
        page = Math.Clamp(page, 1, Math.Max(1, _book.Pages));
        _page = page;
        int token = ++_requestId;
        UpdateChrome();
        ErrorPanel.IsVisible = false;
        Busy.IsVisible = true;
        Busy.IsRunning = true;

        string? file = await _service.GetPageAsync(_book, page);

        // A newer page request bumps _requestId while this one awaits; a stale result returns here
        // so it never overwrites the page now shown, and it also leaves the spinner to the newer
        // request.
        if (token != _requestId) return;
        Busy.IsRunning = false;
        Busy.IsVisible = false;

        if (file == null)
        {
            // A null file means the load failed; the message depends on whether online content is
            // on.
            ErrorText.Text = _service.OnlineEnabled
                ? "这一页没有加载出来\n检查一下网络，或者稍后再试"
                : "这一页需要家长服务器\n请让家长打开在线内容";
            ErrorPanel.IsVisible = true;
            return;
        }

        PageImage.Source = ImageSource.FromFile(file);
        // While zoomed the zoom image mirrors the new page, otherwise it would keep showing the
        // previous one.
        if (_zoom) ZoomImage.Source = PageImage.Source;
        _service.Prefetch(_book, page);
    }

    // ------------------------------------------------------------ 状态

    private void UpdateChrome()
    {
        PageLabel.Text = $"{_book.EditionName} · {_book.Title} · 第 {_page} / {_book.Pages} 页";

        // Setting Value raises ValueChanged; the flag makes OnSliderChanged ignore this
        // programmatic move so it does not start a second load.
        _suppressSlider = true;
        PageSlider.Value = _page;
        _suppressSlider = false;

        PrevButton.IsEnabled = _page > 1;
        NextButton.IsEnabled = _page < _book.Pages;
        PrevButton.Opacity = _page > 1 ? 1.0 : 0.45;
        NextButton.Opacity = _page < _book.Pages ? 1.0 : 0.45;
    }

    private Task Go(int delta) => ShowPageAsync(_page + delta);

    // ------------------------------------------------------------ 交互

    private async void OnPrev(object? sender, EventArgs e) => await Go(-1);

    private async void OnNext(object? sender, EventArgs e) => await Go(1);

    private async void OnTapLeft(object? sender, TappedEventArgs e) => await Go(-1);

    private async void OnTapRight(object? sender, TappedEventArgs e) => await Go(1);

    private async void OnSwipeLeft(object? sender, SwipedEventArgs e) => await Go(1);

    private async void OnSwipeRight(object? sender, SwipedEventArgs e) => await Go(-1);

    private async void OnSliderChanged(object? sender, ValueChangedEventArgs e)
    {
        if (_suppressSlider) return;
        // The slider is continuous, so its value is rounded to a page, e.g. 3.6 becomes 4; an
        // unchanged page triggers no reload.
        int target = (int)Math.Round(e.NewValue);
        if (target == _page) return;
        await ShowPageAsync(target);
    }

    private void OnToggleZoom(object? sender, EventArgs e)
    {
        _zoom = !_zoom;
        ZoomButton.Text = _zoom ? "🔍 还原" : "🔍 放大";
        ZoomImage.Source = _zoom ? PageImage.Source : null;

        ZoomScroll.IsVisible = _zoom;
        PageImage.IsVisible = !_zoom;
        // The tap layer sits above the image and would swallow scroll input, so it is hidden while
        // zoomed.
        TapLayer.IsVisible = !_zoom;
        NextButton.IsVisible = true;
    }

    private async void OnRetry(object? sender, EventArgs e)
    {
        ErrorPanel.IsVisible = false;
        await ShowPageAsync(_page);
    }

    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();
}
