namespace KidsSafeDesktop.Helpers;

public static class UiFx
{
    /// <summary>
    /// Fire-and-forget wrapper for event handlers; PopAsync swallows its own exceptions, so the
    /// async void cannot crash the app.
    /// </summary>
    public static async void Pop(this Microsoft.Maui.Controls.View view)
    {
        await PopAsync(view);
    }

    public static async Task PopAsync(this Microsoft.Maui.Controls.View view, int shrinkMs = 70, int restoreMs = 170)
    {
        if (view == null)
        {
            return;
        }

        try
        {
            // Shrink to 92% then restore to full size; defaults give a 240 ms press animation.
            await view.ScaleTo(0.92, (uint)shrinkMs, Easing.CubicOut);
            await view.ScaleTo(1.0, (uint)restoreMs, Easing.CubicIn);
        }
        catch
        {
            // 视觉反馈失败不影响主流程
        }
    }
}
