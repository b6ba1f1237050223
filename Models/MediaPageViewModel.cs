/*
 * Plain data classes for the audio page. A KidsAudioGroup holds the items listed under it, and
 * each KidsAudioItem names its group through GroupKey. Nothing in this file checks GroupKey
 * against any group's Key.
 */
namespace KidsSafeDesktop.Models;

/// <summary>单条媒体内容</summary>
public class KidsAudioItem
{
    public string Id { get; set; } = string.Empty;
    public string GroupKey { get; set; } = string.Empty;   // 所属大分组 Key
    public string Title { get; set; } = string.Empty;
    public string Emoji { get; set; } = "🎵";
    public string Desc { get; set; } = string.Empty;
    public string Color { get; set; } = "#FF8A65";
    public KidsAudioKind Kind { get; set; }
    public string? FileName { get; set; }      // Kind=File：资源文件名
    /// <summary>在线音频地址（可为空）</summary>
    public string? AudioUrl { get; set; }
    /// <summary>
    /// Defaults to an empty array rather than null, so readers can loop over it without a null
    /// check.
    /// </summary>
    public string[] Lines { get; set; } = Array.Empty<string>();  // Kind=Tts：朗读的句子
    public bool Loop { get; set; }             // 背景音是否循环
    public string Hint { get; set; } = string.Empty;
    public string Locale { get; set; } = "zh"; // TTS 语言：zh 中文 / en 英文
}

/// <summary>内容大分组</summary>
public class KidsAudioGroup
{
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Emoji { get; set; } = "🎵";
    public string Color { get; set; } = "#FF8A65";
    public string Desc { get; set; } = string.Empty;
    public List<KidsAudioItem> Items { get; set; } = new();
}
