using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 故事阅读页：完整呈现故事内容，支持语音朗读。
/// </summary>
public partial class StoryReaderPage : ContentPage
{
    private readonly IStoryService _story;
    private readonly long _storyId;
    private readonly string _title;
    private bool _reading;
    private CancellationTokenSource? _cts;
    private int _readIndex;

    public StoryReaderPage(long storyId, string title, string type) : this()
    {
        _storyId = storyId;
        _title = title;
        // Until RenderBody replaces it, the list holds only the type string, so the read button
        // would speak that.
        _paragraphs = new List<string> { type };
    }

    private List<string> _paragraphs = new();
    private StoryReaderPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _story = ServiceProvider.Get<IStoryService>();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        TitleLabel.Text = _title;
        Busy.IsVisible = true;
        Busy.IsRunning = true;

        var detail = await _story.GetDetailAsync(_storyId);
        Busy.IsRunning = false;
        Busy.IsVisible = false;

        if (detail == null)
        {
            TitleLabel.Text = _title;
            BodyList.Children.Clear();
            BodyList.Children.Add(new Label
            {
                Text = "😢 故事加载失败了，请返回重试。",
                FontSize = 16,
                TextColor = Color.FromArgb("#8D6E63"),
                HorizontalTextAlignment = TextAlignment.Center
            });
            ReadButton.IsEnabled = false;
            return;
        }

        TypeLabel.Text = "🏷️ " + detail.Type;
        TimeLabel.Text = "⏱️ " + detail.ReadTime;
        RenderBody(detail.Content);
    }

    private void RenderBody(string content)
    {
        // One paragraph per line; blank lines are dropped, so "a\n\n b" gives two paragraphs.
        _paragraphs = (content ?? string.Empty)
            .Split('\n')
            .Select(p => p.Trim())
            .Where(p => p.Length > 0)
            .ToList();

        // A placeholder keeps the list non-empty.
        if (_paragraphs.Count == 0)
        {
            _paragraphs.Add("（这个故事还没有正文内容）");
        }

        BodyList.Children.Clear();
        foreach (var p in _paragraphs)
        {
            BodyList.Children.Add(new Label
            {
                Text = p,
                FontSize = 18,
                TextColor = Color.FromArgb("#37474F"),
                LineBreakMode = LineBreakMode.WordWrap,
                Padding = new Thickness(4, 2)
            });
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Ends the reading loop when the page is left.
        _cts?.Cancel();
    }

    private async void OnReadToggle(object sender, EventArgs e)
    {
        await ReadButton.ScaleTo(0.95, 60);
        await ReadButton.ScaleTo(1, 60);

        if (_reading)
        {
            _cts?.Cancel();
            _reading = false;
            ReadButton.Text = "🔊 读给小朋友";
            return;
        }

        if (_paragraphs.Count == 0)
        {
            return;
        }

        // Stops any earlier loop before a new one starts, so two loops never read at once.
        _cts?.Cancel();
        // The loop holds this local source, so a later press that replaces _cts cannot make an
        // older loop keep running.
        var cts = new CancellationTokenSource();
        _cts = cts;
        _reading = true;
        ReadButton.Text = "⏸ 暂停";

        _ = Task.Run(async () =>
        {
            for (var i = _readIndex; i < _paragraphs.Count; i++)
            {
                // Cancellation is checked only between paragraphs; the paragraph being spoken
                // finishes first, because the token is not passed to SpeakAsync.
                if (cts.Token.IsCancellationRequested) return;
                // Records the paragraph being spoken so a resume starts again from that paragraph,
                // not the next one.
                _readIndex = i;
                await Tts.SpeakAsync(_paragraphs[i], "zh");
            }
            // 全部读完 → 复位
            if (!cts.Token.IsCancellationRequested)
            {
                // Button state is changed on the main thread; the index goes back to 0 so the next
                // press reads from the start.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    _reading = false;
                    ReadButton.Text = "🔊 读给小朋友";
                    _readIndex = 0;
                });
            }
        });
    }

    private async void OnBack(object sender, EventArgs e)
    {
        _cts?.Cancel();
        await Navigation.PopAsync();
    }
}
