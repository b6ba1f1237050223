using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Helpers;

/// <summary>故事织机人物图：各维度围成的雷达 / 星图。用 IDrawable 自绘，离线友好，不依赖图表库。</summary>
public sealed class LoomRadarDrawable : IDrawable
{
    /// <summary>各维度的当前得分（0–10）。由页面在改动时设置并调用图形 Invalidate。</summary>
    public IReadOnlyDictionary<string, int> Values { get; set; } = new Dictionary<string, int>();

    public void Draw(ICanvas canvas, RectF rect)
    {
        var dims = StoryLoomCatalog.Dimensions;
        int n = dims.Length;
        if (n == 0) return;

        float cx = rect.Center.X, cy = rect.Center.Y;
        // The radius uses 30% of the shorter side, leaving room for labels drawn 26 units beyond
        // the outer ring.
        float radius = Math.Min(rect.Width, rect.Height) * 0.30f;

        // 同心参考轮：四层，轻色
        canvas.StrokeColor = Color.FromArgb("#2A3568");
        canvas.StrokeSize = 1;
        // Four rings at 1/4, 2/4, 3/4 and the full radius, matching scores 2.5, 5, 7.5 and 10.
        for (int ring = 1; ring <= 4; ring++)
        {
            var r = radius * ring / 4f;
            canvas.DrawPath(RingPath(cx, cy, r, n));
        }

        // 指向每个顶点的辅助线
        canvas.StrokeColor = Color.FromArgb("#232C58");
        for (int i = 0; i < n; i++)
        {
            var a = AngleOf(i, n);
            float x = cx + radius * MathF.Cos(a);
            float y = cy + radius * MathF.Sin(a);
            canvas.DrawLine(cx, cy, x, y);
        }

        // 实得分多边形
        var shape = new PathF();
        for (int i = 0; i < n; i++)
        {
            // A dimension with no score is drawn at 5, the middle ring.
            var value = Values.TryGetValue(dims[i].Key, out var v) ? v : 5;
            // Scores are clamped to 0..10, so 12 plots at the outer ring and negative values at
            // the centre.
            float scale = Math.Clamp(value, 0, 10) / 10f;
            var a = AngleOf(i, n);
            float x = cx + radius * scale * MathF.Cos(a);
            float y = cy + radius * scale * MathF.Sin(a);
            if (i == 0) shape.MoveTo(x, y); else shape.LineTo(x, y);
        }
        shape.Close();
        canvas.FillColor = Color.FromArgb("#33FF6B9D");
        canvas.FillPath(shape);
        canvas.StrokeColor = Color.FromArgb("#FF6B9D");
        canvas.StrokeSize = 2;
        canvas.DrawPath(shape);

        // 各顶点放彩色点 + 外围小标签
        canvas.FontSize = 11;
        for (int i = 0; i < n; i++)
        {
            var a = AngleOf(i, n);
            float x = cx + radius * MathF.Cos(a);
            float y = cy + radius * MathF.Sin(a);
            canvas.FillColor = Color.FromArgb(dims[i].Accent);
            canvas.FillCircle(x, y, 4);

            float lx = cx + (radius + 26) * MathF.Cos(a);
            float ly = cy + (radius + 26) * MathF.Sin(a);
            canvas.FontColor = Color.FromArgb("#C9D2F5");
            // The label box is 80 by 20 centred on the label point; longer names are clipped to
            // it.
            canvas.DrawString(dims[i].Name, lx - 40, ly - 10, 80, 20,
                HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.ClipBounds, 0);
        }
    }

    // 顶部第一个维度从正上方开始，顺时针排开
    private static float AngleOf(int i, int n) => -MathF.PI / 2f + (float)i * 2 * MathF.PI / n;

    /// <summary>
    /// Rings are polygons with the same vertices as the axes, not circles, so the score shape lines
    /// up with them.
    /// </summary>
    private static PathF RingPath(float cx, float cy, float r, int n)
    {
        var p = new PathF();
        for (int i = 0; i < n; i++)
        {
            var a = AngleOf(i, n);
            float x = cx + r * MathF.Cos(a);
            float y = cy + r * MathF.Sin(a);
            if (i == 0) p.MoveTo(x, y); else p.LineTo(x, y);
        }
        p.Close();
        return p;
    }
}
