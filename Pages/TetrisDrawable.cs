using Microsoft.Maui.Graphics;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages
{
    public class TetrisDrawable : IDrawable
    {
        private static readonly Color BoardBg = Color.FromArgb("#37474F");
        private static readonly Color EmptyCell = Color.FromArgb("#2E3B45");
        private static readonly Color GridLine = Color.FromArgb("#455A64");
        private static readonly Color InfoBg = Color.FromArgb("#263238");

        public TetrisGameViewModel? Vm { get; set; }

        public void Draw(ICanvas canvas, RectF rect)
        {
            var vm = Vm;
            if (vm == null || rect.Width < 40 || rect.Height < 40) return;

            float availW = rect.Width - 20;
            float availH = rect.Height - 20;
            // Width budget is 10 board cells plus a 4.2-cell info panel, so 14.2 cells; height is
            // 20 rows. E.g. a 304x444 rect leaves 284x424, giving min(21.2, 20) = 20 per cell.
            float cell = Math.Min(availH / 20f, availW / 14.2f);
            // Cells never shrink below 4 units, so on a very small rect the layout can overflow it
            // rather than collapse.
            cell = Math.Max(cell, 4);

            float boardW = cell * 10;
            float boardH = cell * 20;
            float infoW = cell * 4.2f;
            float gap = 10;
            float totalW = boardW + gap + infoW;

            // Centres the board and the panel as one unit; the 10-unit gap is fixed and does not
            // scale with the cell size.
            float ox = rect.X + (rect.Width - totalW) / 2;
            float oy = rect.Y + (rect.Height - boardH) / 2;

            DrawBoard(canvas, vm, ox, oy, cell, boardW, boardH);

            float infoX = ox + boardW + gap;
            DrawInfo(canvas, vm, infoX, oy, infoW, boardH, cell);
        }

        private static void DrawBoard(ICanvas canvas, TetrisGameViewModel vm,
            float x, float y, float cell, float w, float h)
        {
            canvas.SaveState();
            canvas.FillColor = BoardBg;
            // The background extends 6 units past the grid on every side so the corner radius does
            // not clip the edge cells.
            canvas.FillRoundedRectangle(x - 6, y - 6, w + 12, h + 12, 14);

            for (int r = 0; r < 20; r++)
            {
                for (int c = 0; c < 10; c++)
                {
                    float cx = x + c * cell;
                    float cy = y + r * cell;
                    canvas.FillColor = EmptyCell;
                    canvas.FillRoundedRectangle(cx + 1, cy + 1, cell - 2, cell - 2, cell * 0.16f);
                }
            }

            for (int r = 0; r < 20; r++)
                for (int c = 0; c < 10; c++)
                {
                    // Board values are 1-based colour indexes, with 0 meaning empty, so the colour
                    // lookup subtracts one.
                    int board = vm.Board[r, c];
                    if (board == 0) continue;
                    DrawBlock(canvas, x + c * cell, y + r * cell, cell,
                        Color.FromArgb(TetrisGameViewModel.PieceColors[board - 1]), 1);
                }

            int ghostY = vm.GhostY;
            // The landing outline is drawn only when it lies below the falling piece; when they
            // coincide, the solid piece alone covers those cells.
            if (ghostY > vm.PieceY && !vm.GameOver)
            {
                // Unlike the board, the piece type indexes the colours directly with no offset.
                var gc = Color.FromArgb(TetrisGameViewModel.PieceColors[vm.PieceType]);
                for (int pr = 0; pr < 4; pr++)
                    for (int pc = 0; pc < 4; pc++)
                    {
                        if (vm.Piece[pr, pc] == 0) continue;
                        float cx = x + (vm.PieceX + pc) * cell;
                        float cy = y + (ghostY + pr) * cell;
                        canvas.StrokeColor = gc.WithAlpha(0.35f);
                        canvas.StrokeSize = Math.Max(1, cell * 0.08f);
                        canvas.DrawRoundedRectangle(cx + 2, cy + 2, cell - 4, cell - 4, cell * 0.16f);
                    }
            }

            // Drawn after the outline so the solid piece covers it wherever they overlap.
            if (!vm.GameOver)
            {
                var pieceColor = Color.FromArgb(TetrisGameViewModel.PieceColors[vm.PieceType]);
                for (int pr = 0; pr < 4; pr++)
                    for (int pc = 0; pc < 4; pc++)
                    {
                        if (vm.Piece[pr, pc] == 0) continue;
                        DrawBlock(canvas, x + (vm.PieceX + pc) * cell, y + (vm.PieceY + pr) * cell, cell, pieceColor);
                    }
            }

            canvas.RestoreState();
        }

        /// <summary>
        /// Returns the width and height of the filled cells in a 4x4 shape, or (0, 0) when the
        /// shape is empty.
        /// </summary>
        private static (int w, int h) Box(int[,] m)
        {
            int t = 4, b = -1, l = 4, r = -1;
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++)
                    if (m[i, j] != 0) { if (i < t) t = i; if (i > b) b = i; if (j < l) l = j; if (j > r) r = j; }
            return b < 0 ? (0, 0) : (r - l + 1, b - t + 1);
        }

        /// <summary>
        /// Two layers: the rounded cell in the piece colour, then a faint white bar near the top as
        /// a highlight, scaled by the same alpha.
        /// </summary>
        private static void DrawBlock(ICanvas canvas, float x, float y, float cell, Color color, float alpha = 1)
        {
            float rad = cell * 0.16f;
            canvas.FillColor = color.WithAlpha(alpha);
            canvas.FillRoundedRectangle(x + 1, y + 1, cell - 2, cell - 2, rad);
            canvas.FillColor = Colors.White.WithAlpha(0.22f * alpha);
            canvas.FillRoundedRectangle(x + cell * 0.16f, y + cell * 0.12f, cell * 0.68f, cell * 0.2f, cell * 0.08f);
        }

        private static void DrawInfo(ICanvas canvas, TetrisGameViewModel vm,
            float x, float y, float w, float h, float cell)
        {
            canvas.SaveState();
            canvas.FillColor = InfoBg;
            canvas.FillRoundedRectangle(x, y, w, cell * 6.2f, 14);

            canvas.FontColor = Colors.White.WithAlpha(0.75f);
            canvas.FontSize = Math.Max(10, cell * 0.62f);
            canvas.DrawString("下一个", x, y + cell * 0.55f, w, cell,
                HorizontalAlignment.Center, VerticalAlignment.Center);

            var shape = TetrisGameViewModel.Shapes[vm.NextType];
            var nextColor = Color.FromArgb(TetrisGameViewModel.PieceColors[vm.NextType]);
            var (bw, bh) = Box(shape);
            // Finds the top and left filled offsets so that the preview starts from the shape's
            // own bounds rather than the 4x4 matrix corner.
            int mt = 4, ml = 4;
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++)
                    if (shape[i, j] != 0) { if (i < mt) mt = i; if (j < ml) ml = j; }
            // The preview cell is capped at 0.8 of a board cell and at 1/5.2 of the panel width,
            // so a four-wide shape still fits inside the panel.
            float nc = Math.Min(cell * 0.80f, w / 5.2f);
            float nx = x + (w - bw * nc) / 2;
            float ny = y + cell * 1.5f + (cell * 4 - bh * nc) / 2;
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++)
                    if (shape[r, c] != 0) DrawBlock(canvas, nx + (c - ml) * nc, ny + (r - mt) * nc, nc, nextColor);

            canvas.FontColor = Colors.White.WithAlpha(0.55f);
            canvas.FontSize = Math.Max(9, cell * 0.50f);
            canvas.DrawString($"消行 {vm.Lines}", x, y + cell * 5.4f, w, cell * 0.9f,
                HorizontalAlignment.Center, VerticalAlignment.Center);

            canvas.RestoreState();
        }
    }
}
