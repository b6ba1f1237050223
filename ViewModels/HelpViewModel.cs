using System.Collections.ObjectModel;
using System.Windows.Input;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.ViewModels;

/// <summary>
/// 使用帮助：左侧分类 + 右侧当前分类下的可折叠卡片。
///
/// 同时包含一块「朗读语音检测」区，直接内置在帮助页里——家长一点
/// 「检测语音」就能在这一页看到语音检测结果；没检测到就给出安装指引，
/// 不需要静默失败后家长自己排查不知道哪里坏了。
/// </summary>
public class HelpViewModel : BaseViewModel
{
    private string _selectedCategory = "操作指南";

    public ObservableCollection<string> Categories { get; } =
        new(HelpData.Categories);

    public ObservableCollection<HelpTopic> Topics { get; } = new();

    public string SelectedCategory
    {
        get => _selectedCategory;
        set
        {
            // Reselecting the same category does nothing, so expanded state survives a repeated
            // tap.
            if (!SetProperty(ref _selectedCategory, value)) return;
            ApplyCategory(value);
        }
    }

    public HelpViewModel()
    {
        CheckTtsCommand = new Command(async () => await RefreshTtsAsync());
        TestChineseCommand = new Command(async () => await TestSpeakAsync("zh"));
        TestEnglishCommand = new Command(async () => await TestSpeakAsync("en"));

        ApplyCategory(_selectedCategory);
        // Fire-and-forget probe so the page shows status on open without blocking construction.
        _ = RefreshTtsAsync();
    }

    public void SelectCategory(string category) => SelectedCategory = category;

    public void ToggleTopic(HelpTopic topic) => topic.Toggle();

    private void ApplyCategory(string category)
    {
        Topics.Clear();
        foreach (var topic in HelpData.GetByCategory(category))
        {
            // 每次进入分类时重置为默认展开状态，避免残留上次的折叠状态造成「打开没反应」的错觉
            topic.IsExpanded = topic.DefaultExpanded;
            Topics.Add(topic);
        }
    }

    // ========== 🔊 语音检测 ==========

    private bool _ttsReady;
    private bool _ttsChecking;
    private string _ttsStatusEmoji = "⏳";
    private string _ttsStatusText = "正在检测语音…";
    private string _ttsStatusDetail = string.Empty;
    private Color _ttsStatusColor = Colors.Orange;

    public bool TtsReady
    {
        get => _ttsReady;
        // TtsHintVisible is derived, so its change is raised here alongside TtsReady.
        set { if (SetProperty(ref _ttsReady, value)) OnPropertyChanged(nameof(TtsHintVisible)); }
    }

    public bool TtsChecking
    {
        get => _ttsChecking;
        set => SetProperty(ref _ttsChecking, value);
    }

    // 未检测到语音时显示安装指引的卡片。
    public bool TtsHintVisible => !_ttsReady;

    public string TtsStatusEmoji
    {
        get => _ttsStatusEmoji;
        set => SetProperty(ref _ttsStatusEmoji, value);
    }

    public string TtsStatusText
    {
        get => _ttsStatusText;
        set => SetProperty(ref _ttsStatusText, value);
    }

    public string TtsStatusDetail
    {
        get => _ttsStatusDetail;
        set => SetProperty(ref _ttsStatusDetail, value);
    }

    public Color TtsStatusColor
    {
        get => _ttsStatusColor;
        set => SetProperty(ref _ttsStatusColor, value);
    }

    public ICommand CheckTtsCommand { get; }
    public ICommand TestChineseCommand { get; }
    public ICommand TestEnglishCommand { get; }

    /// <summary>重新探测系统语音包。</summary>
    public async Task RefreshTtsAsync()
    {
        // Guards against overlapping probes from repeated button taps; the flag is cleared only
        // after the probe returns, so an exception from the probe would leave it set and block
        // later checks.
        if (TtsChecking) return;
        TtsChecking = true;

        TtsStatusEmoji = "⏳";
        TtsStatusText = "正在检测语音…";
        TtsStatusDetail = "正在读取系统已安装的语音包列表…";
        TtsStatusColor = Colors.Orange;

        var (ok, detail) = await Tts.ProbeAsync();

        TtsReady = ok;
        TtsStatusEmoji = ok ? "✅" : "⚠️";
        TtsStatusText = ok ? "语音正常" : "未检测到语音包";
        TtsStatusDetail = detail;
        TtsStatusColor = ok ? Colors.Green : Colors.Red;

        TtsChecking = false;
    }

    /// <summary>
    /// 真正朗读一句话来测试（比单纯检测列表更直接）。
    /// </summary>
    public async Task TestSpeakAsync(string locale)
    {
        // Clearing first means LastError afterwards reflects only this test utterance.
        Tts.ClearError();
        if (locale == "en")
            await Tts.SpeakAsync("Hello! This is an English voice test.", "en");
        else
            await Tts.SpeakAsync("你好，我是儿童安全桌面，语音测试成功啦！", "zh");

        var reason = Tts.LastError;
        // An empty error means the request was issued, not that audio was heard, hence the wording
        // asking the parent to listen.
        if (string.IsNullOrEmpty(reason))
        {
            TtsStatusDetail = "已发出朗读请求 ✅ 如果能听到声音，说明语音配置正常；听不到请按下方步骤安装语音包。";
        }
        else
        {
            TtsStatusDetail = "朗读失败：" + reason + "\n请按下方对应系统的步骤安装语音包后重试。";
            TtsStatusColor = Colors.Red;
        }
    }
}
