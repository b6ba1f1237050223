using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 夜空背景：固定坐标的星点 + 一团光晕（比轮询动画省电），渲染无文件依赖。
/// </summary>
public sealed class StarfieldDrawable : IDrawable
{
    private static readonly (float X, float Y, float R)[] Stars = BuildStars();

    private static (float X, float Y, float R)[] BuildStars()
    {
        // 固定种子，保证每次打开星空一致（避免每帧重算的随机抖动）
        var rnd = new Random(20261105);
        var arr = new (float X, float Y, float R)[80];
        for (var i = 0; i < arr.Length; i++)
        {
            // X and Y are fractions from 0 to 1, scaled at draw time so the layout survives a
            // resize. The radius ranges from 0.7 to 2.4.
            arr[i] = ((float)rnd.NextDouble(), (float)rnd.NextDouble(), 0.7f + (float)rnd.NextDouble() * 1.7f);
        }
        return arr;
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // Nothing to draw on a collapsed canvas.
        if (dirtyRect.Width <= 0 || dirtyRect.Height <= 0)
        {
            return;
        }

        // 星点（低对比度，不抢主界面）
        foreach (var (fx, fy, r) in Stars)
        {
            var x = fx * dirtyRect.Width;
            var y = fy * dirtyRect.Height;
            // Bigger stars are brighter: r 0.7 gives alpha 0.21, r 2.4 about 0.48.
            canvas.FillColor = Colors.White.WithAlpha(0.10f + r * 0.16f);
            canvas.FillCircle(x, y, r);
        }

        // 右上角一团冷色光晕（营造"星云"层次）
        canvas.FillColor = Color.FromArgb("#7C5CFF").WithAlpha(0.10f);
        canvas.FillCircle(dirtyRect.Width * 0.82f, dirtyRect.Height * 0.12f, dirtyRect.Width * 0.42f);
    }
}
