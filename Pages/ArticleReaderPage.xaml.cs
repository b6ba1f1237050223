using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Pages;

public partial class ArticleReaderPage : ContentPage
{
    readonly ContentItem _item;
    bool _reading;
    CancellationTokenSource? _cts;
    int _readIndex;

    public ArticleReaderPage(ContentItem item)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _item = item;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        TitleLabel.Text = _item.Title;
        DescLabel.Text = _item.Desc;
        PosterLabel.Text = _item.Emoji;
        HeaderFrame.BackgroundColor = Color.FromArgb(_item.Color);

        // OnAppearing runs again on every return to the page, so tags and paragraphs are cleared
        // first to avoid duplicates.
        TagLayout.Children.Clear();
        foreach (var tag in _item.Tags)
        {
            TagLayout.Children.Add(new Frame
            {
                Padding = new Thickness(10, 4),
                CornerRadius = 14,
                BackgroundColor = Color.FromArgb("#E8F5E9"),
                HasShadow = false,
                Content = new Label
                {
                    Text = "#" + tag,
                    FontSize = 13,
                    TextColor = Color.FromArgb("#2E7D32")
                }
            });
        }

        BodyList.Children.Clear();
        for (int i = 0; i < _item.Body.Length; i++)
        {
            BodyList.Children.Add(new Label
            {
                Text = _item.Body[i],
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
        // Leaving the page stops further paragraphs but keeps _readIndex, so returning resumes at
        // the same paragraph.
        _cts?.Cancel();
    }

    async void OnReadToggle(object? sender, EventArgs e)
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
        // With no paragraphs there is nothing to read, so the button stays in its idle state.
        if (_item.Body.Length == 0) return;
        // Cancels any earlier run still finishing its last paragraph, so two loops never advance
        // _readIndex together.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        _reading = true;
        ReadButton.Text = "⏸ 暂停";

        _ = Task.Run(async () =>
        {
            // Resumes from _readIndex, which the loop sets before each paragraph, so a pause
            // re-reads the paragraph it stopped during rather than skipping it.
            for (int i = _readIndex; i < _item.Body.Length; i++)
            {
                // Cancellation is checked only between paragraphs; a paragraph already passed to
                // Tts.SpeakAsync is not given the token here.
                if (token.IsCancellationRequested) return;
                _readIndex = i;
                await Tts.SpeakAsync(_item.Body[i], "zh");
            }
            // Only a run that reached the end unchanged resets _readIndex to 0, so a cancelled run
            // keeps its place for the next press.
            if (!token.IsCancellationRequested)
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    _reading = false;
                    ReadButton.Text = "🔊 读给小朋友";
                    _readIndex = 0;
                });
        });
    }

    async void OnBack(object? sender, EventArgs e)
    {
        _cts?.Cancel();
        await Navigation.PopAsync();
    }
}

public class SpeechLine : System.ComponentModel.INotifyPropertyChanged
{
    public string Text { get; set; } = string.Empty;

    bool _isCurrent;
    public bool IsCurrent
    {
        get => _isCurrent;
        set
        {
            // Setting the same value raises no change events.
            if (_isCurrent == value) return;
            _isCurrent = value;
            // Background, TextColor and Attributes derive from _isCurrent, so each needs its own
            // notification.
            OnPropertyChanged(nameof(IsCurrent));
            OnPropertyChanged(nameof(Background));
            OnPropertyChanged(nameof(TextColor));
            OnPropertyChanged(nameof(Attributes));
        }
    }

    public Color Background => _isCurrent
        ? Color.FromArgb("#FFE0B2")
        : Colors.Transparent;

    public Color TextColor => _isCurrent
        ? Color.FromArgb("#E65100")
        : Color.FromArgb("#6D4C41");

    public FontAttributes Attributes => _isCurrent
        ? FontAttributes.Bold
        : FontAttributes.None;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
}
