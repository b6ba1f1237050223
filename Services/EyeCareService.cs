using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>
/// 护眼模式：开关、强度（0–1）与自动时段，存于 <c>ChildSettings</c>；
/// 每次变更后保存设置、触发 <see cref="StateChanged"/> 并刷新护眼效果。
/// </summary>
public class EyeCareService : IEyeCareService
{
    private readonly ISettingsService _settings;

    public EyeCareService()
    {
        // The service is resolved once in the constructor, so the settings service must already be
        // registered.
        _settings = ServiceProvider.Get<ISettingsService>();
    }

    private ChildSettings S => _settings.Current;

    public bool IsEnabled => S.EyeCareEnabled;

    public double Intensity => S.EyeCareIntensity;

    public bool AutoEnabled => S.EyeCareAutoEnabled;

    public int AutoStartHour => S.EyeCareAutoStartHour;

    public int AutoEndHour => S.EyeCareAutoEndHour;

    /// <summary>按自动段推导是否生效。供 UI 用。</summary>
    public bool IsEffectivelyOn => EyeCareRules.IsEffectivelyOn(S);

    public event EventHandler? StateChanged;

    public async Task LoadAsync()
    {
        // 由设置服务加载 ChildSettings
        await _settings.LoadAsync();
    }

    public async Task SetEnabledAsync(bool enabled)
    {
        S.EyeCareEnabled = enabled;
        await PersistAsync();
    }

    public async Task SetIntensityAsync(double intensity)
    {
        // Intensity is clamped to 0–1, e.g. 1.4 is stored as 1.0.
        S.EyeCareIntensity = Math.Clamp(intensity, 0.0, 1.0);
        await PersistAsync();
    }

    public async Task SetAutoAsync(bool auto)
    {
        S.EyeCareAutoEnabled = auto;
        await PersistAsync();
    }

    public async Task SetAutoRangeAsync(int startHour, int endHour)
    {
        // Hours are clamped to 0–23 each; start may be later than end, and EyeCareRules decides
        // how such a range is read.
        S.EyeCareAutoStartHour = Math.Clamp(startHour, 0, 23);
        S.EyeCareAutoEndHour = Math.Clamp(endHour, 0, 23);
        await PersistAsync();
    }

    private async Task PersistAsync()
    {
        // Settings are saved before listeners and the refresh run, so both see values that are
        // already persisted.
        await _settings.SaveAsync();
        StateChanged?.Invoke(this, EventArgs.Empty);
        EyeCare.Refresh();
    }
}
