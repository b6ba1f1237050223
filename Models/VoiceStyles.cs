namespace KidsSafeDesktop.Models;

/// <summary>
/// 故事朗读的"语音风格" —— 纯 TTS 换角色，零外部音频文件。
/// 系统 Pitch(音调) 与 Rate(语速) 是正交参数，组合出不同角色。
///
/// 名称   Pitch   Rate
/// 温柔姐姐 1.12   1.25
/// 慈祥爷爷 0.84   1.45
/// 活泼小伙伴 1.32   0.82
/// 标准朗读 1.00   1.00
/// </summary>
public static class VoiceStyles
{
    /// <summary>
    /// Preference key under which the selected style's Key is stored; renaming it makes saved
    /// choices fall back to Default.
    /// </summary>
    public const string PrefKey = "story_voice_style";

    // 音调边界：< 0.5 几乎机械音；> 1.6 会尖。
    public const float MinPitch = 0.5f;
    public const float MaxPitch = 1.6f;

    public static readonly VoiceStyle Gentle  = new("gentle",  "温柔姐姐", "🌸", 1.12f, 1.25f, "声音轻一点，句子之间多留点空白");
    public static readonly VoiceStyle Grandpa = new("grandpa", "慈祥爷爷", "🧓", 0.84f, 1.45f, "低沉缓慢，像坐在床边慢慢讲");
    public static readonly VoiceStyle Buddy   = new("buddy",   "活泼小伙伴", "🐣", 1.32f, 0.82f, "清脆利落，故事走得更快");
    public static readonly VoiceStyle Plain   = new("plain",   "标准朗读", "📖", 1.00f, 1.00f, "系统原本的声音，不快不慢");

    public static readonly VoiceStyle[] All = new[] { Gentle, Grandpa, Buddy, Plain };

    public static VoiceStyle Default => Gentle;

    /// <summary>
    /// Key match ignores case; an unknown key, including one saved by a removed style, resolves to
    /// Default rather than null.
    /// </summary>
    public static VoiceStyle ByKey(string key)
        => All.FirstOrDefault(s => s.Key.Equals(key, StringComparison.OrdinalIgnoreCase)) ?? Default;

    /// <summary>当前风格，从 Preferences 读。</summary>
    public static VoiceStyle Current
    {
        get
        {
            // Any failure reading preferences yields Default, so callers never see an exception or
            // null here.
            try { return ByKey(Microsoft.Maui.Storage.Preferences.Get(PrefKey, Default.Key)); }
            catch { return Default; }
        }
    }

    public static void Set(VoiceStyle style)
    {
        // Failure to persist is swallowed; Current then keeps returning the previous or default
        // style.
        try { Microsoft.Maui.Storage.Preferences.Set(PrefKey, style.Key); }
        catch { }
    }
}
