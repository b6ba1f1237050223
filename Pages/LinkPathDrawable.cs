using System.Collections.Generic;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Pages
{
    /// <summary>
    /// 連連看路徑繪製器：在網格上畫出兩點之間的轉折連線。
    /// Points 為 (row, col) 的有序陣列；Cell 為每格像素大小，用於算出格中心座標。
    /// </summary>
    public class LinkPathDrawable : IDrawable
    {
        public List<(int row, int col)>? Points { get; set; }
        public double Cell { get; set; } = 62.0;

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            // A line needs at least two points, so null, empty or single-point paths draw nothing.
            if (Points == null || Points.Count < 2) return;
            float cell = (float)Cell;

            canvas.StrokeColor = Colors.OrangeRed;
            // Stroke width scales with the cell but never drops below 6; at the default 62 the
            // width is 9.92, and any cell under 37.5 gets the 6 floor.
            canvas.StrokeSize = System.Math.Max(6f, cell * 0.16f);
            canvas.StrokeLineCap = LineCap.Round;
            canvas.StrokeLineJoin = LineJoin.Round;

            // Each consecutive pair becomes one segment, and round joins hide the seams at the
            // turns.
            for (int i = 0; i < Points.Count - 1; i++)
            {
                var (fr, fc) = Points[i];
                var (tr, tc) = Points[i + 1];
                // row/col → 像素中心：col 對應 X，row 對應 Y
                float x1 = fc * cell + cell / 2f;
                float y1 = fr * cell + cell / 2f;
                float x2 = tc * cell + cell / 2f;
                float y2 = tr * cell + cell / 2f;
                canvas.DrawLine(x1, y1, x2, y2);
            }
        }
    }
}
