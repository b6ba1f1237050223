// Stand-in for MAUI Essentials' TextToSpeech on Windows. There is no voice here: it prints what
// is spoken and finishes after a time proportional to the text (KIDSSAFE_TTS_MS_PER_CHAR ms per
// character at rate 1, default 150), one utterance at a time like the real engine; cancelling the
// token ends it early. The installed voices are a zh-CN and an en-US one, or none when
// KIDSSAFE_TTS_VOICES is "none" (a Windows without speech packs).
using System.Globalization;
using System.Reflection;

namespace KidsSafeDesktop.Stubs;

internal sealed class TextToSpeechStandIn : ITextToSpeech
{
    private static double _msPerChar = 150;
    private static bool _noVoices;

    private readonly SemaphoreSlim _speaking = new(1, 1);
    private readonly Locale[] _locales =
    [
        NewLocale("zh-CN", "CN", "Microsoft Huihui - Chinese (Simplified, PRC)", "zh-CN-Huihui"),
        NewLocale("en-US", "US", "Microsoft Zira - English (United States)", "en-US-Zira"),
    ];

    /// <summary>Re-read on each EssentialsStandIns.Install().</summary>
    internal static void ReadPace()
    {
        _msPerChar = double.TryParse(Environment.GetEnvironmentVariable("KIDSSAFE_TTS_MS_PER_CHAR"),
            NumberStyles.Float, CultureInfo.InvariantCulture, out var ms) && ms >= 0 ? ms : 150;
        _noVoices = Environment.GetEnvironmentVariable("KIDSSAFE_TTS_VOICES") == "none";
    }

    public Task<IEnumerable<Locale>> GetLocalesAsync() => Task.FromResult<IEnumerable<Locale>>(_noVoices ? [] : _locales);

    public async Task SpeakAsync(string text, SpeechOptions? options = null, CancellationToken cancelToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(text);
        await _speaking.WaitAsync(cancelToken).ConfigureAwait(false);
        try
        {
            var rate = options?.Rate is float r && r > 0 ? r : 1f;
            var voice = options?.Locale?.Language ?? "default";
            var pitch = options?.Pitch is float p ? $" pitch {p.ToString(CultureInfo.InvariantCulture)}" : "";
            Console.WriteLine($"[TTS {voice}{pitch}] {text}");
            await Task.Delay(TimeSpan.FromMilliseconds(_msPerChar * text.Length / rate), cancelToken).ConfigureAwait(false);
        }
        finally
        {
            _speaking.Release();
        }
    }

    /// <summary>Locale's constructor is internal to Essentials, as only platforms create voices.</summary>
    private static Locale NewLocale(string language, string country, string name, string id) =>
        (Locale)typeof(Locale).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic,
            [typeof(string), typeof(string), typeof(string), typeof(string)])!
            .Invoke([language, country, name, id]);
}
