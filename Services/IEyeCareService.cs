namespace KidsSafeDesktop.Services;

/// <summary>护眼模式：开关、强度与自动时段。</summary>
public interface IEyeCareService
{
    bool IsEnabled { get; }
    double Intensity { get; }
    bool AutoEnabled { get; }
    int AutoStartHour { get; }
    int AutoEndHour { get; }
    bool IsEffectivelyOn { get; }
    event EventHandler? StateChanged;
    Task LoadAsync();
    Task SetEnabledAsync(bool enabled);
    Task SetIntensityAsync(double intensity);
    Task SetAutoAsync(bool auto);
    Task SetAutoRangeAsync(int startHour, int endHour);
}
