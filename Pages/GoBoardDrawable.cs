using Microsoft.Maui.Graphics;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Pages
{
    /// <summary>
    /// 围棋棋盘绘制
    /// </summary>
    public sealed class GoBoardDrawable : IDrawable
    {
        public GoEngine? Engine { get; set; }
        public bool ShowLastMove { get; set; } = true;

        // 棋盘颜色
        private static readonly Color WoodLight = Color.FromArgb("#F0C98A");
        private static readonly Color WoodDark = Color.FromArgb("#D9A45B");
        private static readonly Color LineColor = Color.FromArgb("#6B4A20");
        private static readonly Color BlackStone = Color.FromArgb("#263238");
        private static readonly Color BlackStoneEdge = Color.FromArgb("#101418");
        private static readonly Color WhiteStone = Color.FromArgb("#FFFDF7");
        private static readonly Color WhiteStoneEdge = Color.FromArgb("#B9AE9A");

        /// <summary>
        /// 计算网格起始位置（视图坐标）
        /// </summary>
        public static (float cell, float left, float top, float gridSize) Measure(float width, float height)
        {
            int s = 9;
            // Dividing by 8 + 1.8 leaves 0.9 cell of margin on each side of the 8-cell grid, which
            // is exactly the board padding below; e.g. 360 wide gives cell 36.7, grid 293.6, left
            // 33.
            float cell = MathF.Min(width, height) / (s - 1 + 1.8f);
            float grid = cell * (s - 1);
            // Centers the grid on both axes, so the longer side gets extra empty space beyond the
            // margin.
            float left = (width - grid) / 2;
            float top = (height - grid) / 2;
            return (cell, left, top, grid);
        }

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            if (Engine == null) return;
            var (cell, left, top, grid) = Measure(dirtyRect.Width, dirtyRect.Height);
            // A zero or negative view size gives a non-positive cell, and nothing is drawn.
            if (cell <= 0) return;

            // 木纹底板
            float pad = cell * 0.9f;
            var boardRect = new RectF(left - pad, top - pad, grid + pad * 2, grid + pad * 2);
            float radius = cell * 0.6f;
            canvas.FillColor = WoodDark;
            canvas.FillRoundedRectangle(boardRect, radius, radius);
            // The 3-unit inset leaves a dark rim showing around the lighter face.
            var innerRect = new RectF(boardRect.X + 3, boardRect.Y + 3, boardRect.Width - 6, boardRect.Height - 6);
            canvas.FillColor = WoodLight;
            canvas.FillRoundedRectangle(innerRect, radius * 0.9f, radius * 0.9f);

            // 线
            canvas.StrokeColor = LineColor;
            // Keeps lines at least one unit thick on very small boards.
            canvas.StrokeSize = Math.Max(1f, cell * 0.055f);
            int gs = 9;
            for (int i = 0; i < gs; i++)
            {
                float x = left + i * cell;
                float y = top + i * cell;
                canvas.DrawLine(x, top, x, top + grid);
                canvas.DrawLine(left, y, left + grid, y);
            }

            // 星位
            canvas.FillColor = LineColor;
            // Star points as (row, column) on the 9x9 grid; row maps to y and column to x.
            foreach (var (r, c) in new[] { (2, 2), (2, 6), (4, 4), (6, 2), (6, 6) })
            {
                float cx = left + c * cell;
                float cy = top + r * cell;
                canvas.FillCircle(cx, cy, cell * 0.10f);
            }

            // 棋子
            float stoneR = cell * 0.46f;
            for (int r = 0; r < gs; r++)
            {
                for (int c = 0; c < gs; c++)
                {
                    byte v = Engine.At(r, c);
                    // Zero means an empty point, 1 black, and any other nonzero value is drawn
                    // white.
                    if (v != 0)
                        DrawStone(canvas, left + c * cell, top + r * cell, stoneR, isBlack: v == 1);
                }
            }

            // 上一手标记
            if (ShowLastMove && Engine.LastMove is var lm && lm.HasValue)
            {
                var (r, c) = lm.Value;
                float cx = left + c * cell, cy = top + r * cell;
                byte v = Engine.At(r, c);
                // The marker takes the opposite colour to the stone so it stays visible.
                canvas.FillColor = v == 1 ? Colors.White : Colors.Black;
                canvas.FillCircle(cx, cy, cell * 0.13f);
            }
        }

        /// <summary>绘制一颗立体棋子（阴影 + 本体 + 高光）</summary>
        private static void DrawStone(ICanvas canvas, float cx, float cy, float radius, bool isBlack)
        {
            // 阴影
            canvas.FillColor = Color.FromRgba(0, 0, 0, 45);
            // The shadow is drawn first and offset down-right so the stone covers most of it.
            canvas.FillCircle(cx + radius * 0.1f, cy + radius * 0.14f, radius);
            // 本体
            canvas.FillColor = isBlack ? BlackStone : WhiteStone;
            canvas.FillCircle(cx, cy, radius);
            // 描边
            canvas.StrokeColor = isBlack ? BlackStoneEdge : WhiteStoneEdge;
            canvas.StrokeSize = Math.Max(0.8f, radius * 0.09f);
            canvas.DrawCircle(cx, cy, radius);
            // 高光
            canvas.FillColor = isBlack ? Color.FromRgba(255, 255, 255, 55) : Color.FromRgba(255, 255, 255, 200);
            canvas.FillCircle(cx - radius * 0.30f, cy - radius * 0.32f, radius * 0.30f);
        }
    }
}
