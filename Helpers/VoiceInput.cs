namespace KidsSafeDesktop.Helpers;

/// <summary>
/// Only persists the voice-input switch; IsSupported is always false and ListenAsync always yields
/// null.
/// </summary>
public static class VoiceInput
{
    public const string PrefKey = "voice_input_on";

    public static bool Enabled
    {
        // Reading falls back to off when preferences are unavailable.
        get
        {
            try
            {
                return Preferences.Get(PrefKey, false);
            }
            catch
            {
                return false;
            }
        }
        set
        {
            try
            {
                Preferences.Set(PrefKey, value);
            }
            catch
            {
                // 偏好设置不可用时仅损失持久化，不阻断流程
            }
        }
    }

    public static bool IsSupported => false;

    public static Task<string?> ListenAsync(string prompt = "")
    {
        return Task.FromResult<string?>(null);
    }
}
