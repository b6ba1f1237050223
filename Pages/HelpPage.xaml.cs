using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 操作帮助：左侧分类，右侧可折叠的帮助卡片；顶部是语音自检，每张卡片都可以朗读。
/// </summary>
public partial class HelpPage : ContentPage
{
    private const string VoiceCategory = "语音配置";

    private readonly HelpViewModel _vm;
    /// <summary>Cancels the topic being read when another is started or the page is left.</summary>
    private CancellationTokenSource? _speakCts;

    public HelpPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new HelpViewModel();
        BindingContext = _vm;
        UpdateCategoryButtons();
    }

    private void OnCategoryClicked(object? sender, EventArgs e)
    {
        if (sender is Button { BindingContext: string category })
        {
            _vm.SelectCategory(category);
            UpdateCategoryButtons();
        }
    }

    private void OnShowVoiceGuide(object? sender, EventArgs e)
    {
        _vm.SelectCategory(VoiceCategory);
        UpdateCategoryButtons();
    }

    /// <summary>
    /// The chips are made by the BindableLayout, so the selected one is painted here: filled for the
    /// current category, the KidChip colours for the rest.
    /// </summary>
    private void UpdateCategoryButtons()
    {
        foreach (var child in CategoryList.Children)
        {
            if (child is not Button btn) continue;
            bool on = btn.BindingContext is string c && c == _vm.SelectedCategory;
            btn.BackgroundColor = on ? Color.FromArgb("#6A3FB5") : Color.FromArgb("#F1EAFF");
            btn.TextColor = on ? Colors.White : Color.FromArgb("#6A3FB5");
        }
    }

    private void OnTopicTapped(object? sender, TappedEventArgs e)
    {
        if (sender is BindableObject { BindingContext: HelpTopic topic })
            _vm.ToggleTopic(topic);
    }

    private async void OnReadTopic(object? sender, EventArgs e)
    {
        if (sender is not BindableObject { BindingContext: HelpTopic topic }) return;
        var cts = RestartSpeech();
        await Tts.SpeakAsync(SpeechText(topic), "zh", cts.Token);
    }

    /// <summary>
    /// Opens the system's speech settings (Windows: 设置 → 时间和语言 → 语音), where voices are added;
    /// if the system will not open them, says where to find them.
    /// </summary>
    private async void OnOpenSpeechSettings(object? sender, EventArgs e)
    {
        bool opened;
        try
        {
            opened = await Launcher.Default.OpenAsync(new Uri("ms-settings:speech"));
        }
        catch (Exception)
        {
            opened = false;
        }
        if (!opened)
            await DisplayAlert("系统语音设置", "请手动打开：设置 → 时间和语言 → 语音，点「添加语音」安装中文语音包。", "知道了");
    }

    private void OnStopSpeak(object? sender, EventArgs e) => StopSpeech();

    /// <summary>
    /// Title, summary and steps as one text for speech. The circled step numbers (①–⑳) are dropped,
    /// since speech engines read them oddly and the order is already clear when heard.
    /// </summary>
    public static string SpeechText(HelpTopic topic)
    {
        var sb = new System.Text.StringBuilder();
        foreach (var part in new[] { topic.Title, topic.Summary }.Concat(topic.Steps))
        {
            var text = new string(part.Where(ch => ch < '\u2460' || ch > '\u2473').ToArray()).Trim();
            if (text.Length == 0) continue;
            sb.Append(text);
            // A sentence already ending in a stop or question mark gets no second one.
            if ("。！？!?".IndexOf(text[^1]) < 0) sb.Append('。');
        }
        return sb.ToString();
    }

    private CancellationTokenSource RestartSpeech()
    {
        StopSpeech();
        _speakCts = new CancellationTokenSource();
        return _speakCts;
    }

    private void StopSpeech()
    {
        // Cancelled but not disposed: the speech call may still be holding the token.
        _speakCts?.Cancel();
        _speakCts = null;
    }

    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Leaving the page stops the reading, so it does not run on over the next page.
        StopSpeech();
    }
}
