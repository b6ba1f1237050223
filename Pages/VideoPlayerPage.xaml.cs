using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using System.Threading;
using System.Threading.Tasks;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 宝宝看内容播放页：视频播放 <-> 听讲解模式
/// </summary>
public partial class VideoPlayerPage : ContentPage
{
    private readonly ContentItem _item;
    private bool _hasVideo;
    private bool _narrationPlaying;
    private bool _showNarration; // true=讲解, false=视频
    private CancellationTokenSource? _cts;
    private int _narrIndex;

    public VideoPlayerPage(ContentItem item)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _item = item;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        TitleLabel.Text = _item.Emoji + " " + _item.Title;
        PosterLabel.Text = _item.Emoji;
        NameLabel.Text = _item.Title;
        DescLabel.Text = _item.Desc;

        // 解析视频源：优先 URL，其次本地 assets
        var videoPath = ResolveVideoSource();
        _hasVideo = videoPath != null;

        if (_hasVideo)
        {
            // WebView 播放视频
            var html = $"<html><body style='margin:0;background:#000;'>" +
                       $"<video src=\"{videoPath}\" controls autoplay style='width:100%;height:100vh;object-fit:contain;'></video>" +
                       $"</body></html>";
            VideoView.Source = new HtmlWebViewSource { Html = html };
            ShowVideo();
        }
        else
        {
            // 无视频，直接开启旁白模式
            ModeButton.IsVisible = false;
            ShowNarration();
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Stops narration from continuing after the page is left; clearing the source stops video
        // playback.
        _cts?.Cancel();
        try { VideoView.Source = null; } catch { }
    }

    private string? ResolveVideoSource()
    {
        // 在线 URL
        if (!string.IsNullOrEmpty(_item.VideoUrl))
            return _item.VideoUrl;

        // 本地 assets：复制到 AppDataDirectory 后播放
        if (!string.IsNullOrEmpty(_item.VideoFileName))
        {
            try
            {
                var dest = Path.Combine(FileSystem.AppDataDirectory, "video", _item.VideoFileName);
                Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
                if (!File.Exists(dest))
                {
                    // Blocking on .Result because OnAppearing is synchronous; the copy happens
                    // once, later visits reuse the file already in AppDataDirectory.
                    using var src = FileSystem.OpenAppPackageFileAsync("Video/" + _item.VideoFileName).Result;
                    using var dst = File.Create(dest);
                    src.CopyTo(dst);
                }
                // WebView 可接受本地文件路径
                return dest;
            }
            catch { }
        }

        return null;
    }

    private void OnToggleMode(object sender, EventArgs e)
    {
        if (_showNarration) ShowVideo();
        else ShowNarration();
    }

    private void ShowVideo()
    {
        _showNarration = false;
        VideoView.IsVisible = true;
        NarrationPanel.IsVisible = false;
        ModeButton.Text = "🔊 听讲解";
        ModeButton.IsVisible = true;
    }

    private void ShowNarration()
    {
        _showNarration = true;
        if (_hasVideo)
            _ = VideoView.EvaluateJavaScriptAsync("var v=document.querySelector('video');if(v)v.pause();");
        VideoView.IsVisible = false;
        NarrationPanel.IsVisible = true;
        ModeButton.Text = "🎬 看视频";
        // The switch back to video is offered only when a source was resolved.
        ModeButton.IsVisible = _hasVideo;

        // 重新构建讲解句子列表
        NarrationList.Children.Clear();
        for (int i = 0; i < _item.NarrationLines.Length; i++)
        {
            var lbl = new Label
            {
                Text = _item.NarrationLines[i],
                FontSize = 18,
                TextColor = Color.FromArgb("#37474F"),
                Padding = new Thickness(10, 8),
                BackgroundColor = Colors.Transparent
            };
            NarrationList.Children.Add(lbl);
        }
    }

    private async void OnNarrationToggle(object sender, EventArgs e)
    {
        // The two scale steps give a press effect and delay the toggle by about 120 ms.
        await NarrationButton.ScaleTo(0.95, 60);
        await NarrationButton.ScaleTo(1, 60);

        if (_narrationPlaying)
        {
            _cts?.Cancel();
            _narrationPlaying = false;
            NarrationButton.Text = "▶️ 听讲解";
            return;
        }

        // With no lines the button only shows a message and no loop is started.
        if (_item.NarrationLines.Length == 0)
        {
            NarrationButton.Text = "暂无讲解";
            return;
        }

        _cts?.Cancel();
        // The loop captures this local source rather than _cts, so a later tap that replaces _cts
        // cannot make an older loop see the new, uncancelled token.
        var cts = new CancellationTokenSource();
        _cts = cts;
        _narrationPlaying = true;
        NarrationButton.Text = "⏸ 暂停";

        // 顺序播报讲解语，边读边高亮当前句子
        _ = Task.Run(async () =>
        {
            // Resumes from the last highlighted line, so pausing and tapping again repeats the
            // interrupted line rather than skipping it; a finished run resets this to zero.
            for (int i = _narrIndex; i < _item.NarrationLines.Length; i++)
            {
                // Cancellation is only checked between lines, so a line already being spoken by
                // Tts.SpeakAsync runs to its end after pause or leaving the page.
                if (cts.Token.IsCancellationRequested) return;

                int idx = i;
                // Highlighting and the shared index are updated on the main thread because the
                // loop runs on a worker thread and touches UI elements.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    _narrIndex = idx;
                    for (int n = 0; n < NarrationList.Children.Count; n++)
                    {
                        if (NarrationList.Children[n] is Label lb)
                            lb.BackgroundColor = n == idx
                                ? Color.FromArgb("#E3F2FD")
                                : Colors.Transparent;
                    }
                });

                await Tts.SpeakAsync(_item.NarrationLines[i], "zh");
            }

            // Only a run that reached the end resets state; a paused run keeps _narrIndex so the
            // next tap resumes there.
            if (!cts.Token.IsCancellationRequested)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    _narrationPlaying = false;
                    _narrIndex = 0;
                    NarrationButton.Text = "▶️ 听讲解";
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
