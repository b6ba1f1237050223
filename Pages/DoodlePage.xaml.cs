using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// A single stroke in the doodle drawing — a series of points and a color.
/// </summary>
public class DoodleStroke
{
    public List<PointF> Points { get; } = [];
    public Color Color { get; set; } = Colors.Black;
    public float Width { get; set; } = 8f;
}

/// <summary>
/// IDrawable implementation for the GraphicsView doodle canvas.
/// Draws all strokes on a white background.
/// </summary>
public class DoodleDrawable : IDrawable
{
    public List<DoodleStroke> Strokes { get; } = [];

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // White background
        canvas.FillColor = Colors.White;
        // Only the dirty rectangle is cleared, and strokes are then drawn in list order, later
        // ones on top.
        canvas.FillRectangle(dirtyRect);

        foreach (var stroke in Strokes)
        {
            // A stroke with no points yet is skipped, so nothing is drawn for it.
            if (stroke.Points.Count == 0) continue;

            canvas.StrokeColor = stroke.Color;
            canvas.StrokeSize = stroke.Width;
            canvas.StrokeLineCap = LineCap.Round;
            canvas.StrokeLineJoin = LineJoin.Round;

            // Draw each stroke as connected line segments
            if (stroke.Points.Count == 1)
            {
                // Single tap — draw a filled circle dot
                var pt = stroke.Points[0];
                canvas.FillColor = stroke.Color;
                // Radius is half the pen width, so a tapped dot is exactly as wide as a drawn line
                // would be; width 8 gives radius 4.
                canvas.FillCircle(pt.X, pt.Y, stroke.Width / 2f);
            }
            else
            {
                var prev = stroke.Points[0];
                for (int i = 1; i < stroke.Points.Count; i++)
                {
                    var curr = stroke.Points[i];
                    // Each segment starts at the previous point, so consecutive segments share
                    // endpoints; the round caps and joins set above hide gaps at these corners.
                    canvas.DrawLine(prev.X, prev.Y, curr.X, curr.Y);
                    prev = curr;
                }
            }
        }
    }
}
