using Microsoft.Maui.Controls;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 护眼护色层的**统一调用点**——平台实现叠在窗口上，本类只负责「何时重新判定叠不叠」。
/// 用户在设置里切开关后调用 <see cref="Refresh"/> 即原地生效。
/// </summary>
public static class EyeCare
{
    private static Window? _window;
    private static bool _handlerHooked;

    /// <summary>应用起始时调用一次，给窗口挂好后续重新判定的入口。</summary>
    public static void Attach(Window window)
    {
        if (window == null) return;
        _window = window;
        // If the platform handler already exists, the overlay can apply immediately with no hook.
        if (window.Handler != null) { Refresh(); return; }   // 已有平台句柄：直从设置应用
        // Guards against subscribing twice when Attach is called again before the handler appears.
        if (_handlerHooked) return;
        _handlerHooked = true;
        window.HandlerChanged += OnWindowHandlerChanged;       // 首次挂上平台句柄：把意向重应用一遍
    }

    private static void OnWindowHandlerChanged(object? sender, EventArgs e)
    {
        if (_window?.Handler == null) return;
        // Unsubscribes after the first handler, so later handler changes do not re-run Refresh.
        _window.HandlerChanged -= OnWindowHandlerChanged;
        _handlerHooked = false;
        Refresh();
    }

    /// <summary>读当前设置，把护眼「应不应该开」+ 强度交给平台原生层。</summary>
    public static void Refresh()
    {
        var w = _window;
        if (w == null) return;
        KidsSafeDesktop.Models.ChildSettings s;
        // If the settings service is unavailable, nothing is applied and the overlay stays as it
        // is.
        try { s = ServiceProvider.Get<ISettingsService>().Current; }
        catch { return; }

        // Both the on/off state and opacity are recomputed from current settings on each call.
        NativeEyeCare.Apply(w, EyeCareRules.IsEffectivelyOn(s), EyeCareRules.ToOpacity(s.EyeCareIntensity));
    }
}
