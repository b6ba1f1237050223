using System.Collections.Concurrent;
using Microsoft.Maui.Media;

namespace KidsSafeDesktop.Helpers;

/// <summary>
/// Static TTS wrapper that never lets a speech failure reach the caller; the last failure message
/// is kept in LastError for diagnostics.
/// </summary>
public static class Tts
{
    private static string? _lastError;
    public static string? LastError => _lastError;

    public static void ClearError() => _lastError = null;
    public static async Task SpeakAsync(string text, string? localePrefix = null)
    {
        await SpeakAsync(text, localePrefix, CancellationToken.None);
    }

    public static async Task SpeakAsync(string text, string? localePrefix, CancellationToken ct, float pitch = 1.0f)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        if (ct.IsCancellationRequested)
        {
            return;
        }

        try
        {
            Microsoft.Maui.Media.Locale? locale = null;
            if (!string.IsNullOrWhiteSpace(localePrefix))
            {
                locale = await ResolveLocaleAsync(localePrefix);
            }

            // Pitch within 0.001 of 1.0 counts as default, so options stay null when no locale was
            // found either; e.g. pitch 1.0005 sends no pitch, pitch 2.0 is clamped to 1.6.
            var bendPitch = Math.Abs(pitch - 1.0f) > 0.001f;
            var options = (locale == null && !bendPitch) ? null : new SpeechOptions
            {
                Locale = locale,
                Pitch = bendPitch ? Math.Clamp(pitch, Models.VoiceStyles.MinPitch, Models.VoiceStyles.MaxPitch) : null
            };

            await TextToSpeech.SpeakAsync(text, options, ct);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            _lastError = ex.Message;
            // A cancelled token is not an error worth retrying; stop after recording the message.
            if (ct.IsCancellationRequested)
            {
                return;
            }
            try
            {
                var fb = Math.Abs(pitch - 1.0f) > 0.001f
                    ? new SpeechOptions { Pitch = Math.Clamp(pitch, Models.VoiceStyles.MinPitch, Models.VoiceStyles.MaxPitch) }
                    : null;
                await TextToSpeech.SpeakAsync(text, fb, ct);
            }
            catch (Exception ex2) { _lastError = ex2.Message; /* 静默：不让任何 TTS 异常冒泡到 UI */ }
        }
    }

    /// <summary>
    /// Caches misses as null too, so an unmatched prefix queries the engine only once per process.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Microsoft.Maui.Media.Locale?> _localeCache = new();

    private static async Task<Microsoft.Maui.Media.Locale?> ResolveLocaleAsync(string prefix)
    {
        if (_localeCache.TryGetValue(prefix, out var cached))
        {
            return cached;
        }

        Microsoft.Maui.Media.Locale? found = null;
        try
        {
            var locales = await TextToSpeech.GetLocalesAsync();
            // Prefix match wins over substring match; e.g. "zh" picks "zh-CN" before any language
            // merely containing "zh". Matching is case-insensitive.
            found = locales.FirstOrDefault(l =>
                       l.Language != null &&
                       l.Language.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                 ?? locales.FirstOrDefault(l =>
                       l.Language != null &&
                       l.Language.Contains(prefix, StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception) { /* 忽略：找不到对应语音则用默认引擎 */ }

        // A lookup that threw is also cached as null, so a transient failure sticks until restart.
        _localeCache[prefix] = found;
        return found;
    }

    /// <summary>
    /// Reports whether any voices are installed and whether Chinese and English voices exist; never
    /// throws, returns ok=false with a message instead.
    /// </summary>
    public static async Task<(bool ok, string msg)> ProbeAsync()
    {
        try
        {
            var locales = await TextToSpeech.GetLocalesAsync();
            var count = locales?.Count() ?? 0;
            if (count == 0)
            {
                return (false, "设备未安装任何语音包（TTS voices），朗读功能无法出声。");
            }

            var hasZh = locales!.Any(l => l.Language != null && l.Language.StartsWith("zh", StringComparison.OrdinalIgnoreCase));
            var hasEn = locales!.Any(l => l.Language != null && l.Language.StartsWith("en", StringComparison.OrdinalIgnoreCase));
            var note = hasZh ? "" : "（未检测到中文语音包，中文朗读可能失败，建议安装）";
            return (true, $"可用语音包 {count} 个（含中文：{hasZh}，含英文：{hasEn}）{note}");
        }
        catch (Exception ex)
        {
            _lastError = ex.Message;
            return (false, "TTS 引擎初始化失败：" + ex.Message);
        }
    }
}
