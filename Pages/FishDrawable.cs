using Microsoft.Maui.Graphics;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.ViewModels;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// Renders the water backdrop and all fish each frame; draws nothing but the backdrop until Vm is
/// set.
/// </summary>
public class FishDrawable : IDrawable
{
    public FishGameViewModel? Vm { get; set; }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        canvas.FillColor = Color.FromArgb("#B3E5FC");
        canvas.FillRectangle(dirtyRect);

        canvas.FillColor = Color.FromArgb("#81D4FA");
        canvas.FillCircle(dirtyRect.Width * 0.2f, dirtyRect.Height * 0.25f, 6);
        canvas.FillCircle(dirtyRect.Width * 0.75f, dirtyRect.Height * 0.4f, 9);
        canvas.FillCircle(dirtyRect.Width * 0.5f, dirtyRect.Height * 0.7f, 5);

        // The backdrop still paints before Vm is assigned, so the first frame is never blank.
        if (Vm == null) return;
        foreach (var f in Vm.Others) DrawFish(canvas, f, false);
        // Player is drawn last so it stays on top of every other fish.
        DrawFish(canvas, Vm.Player, true);
    }

    private static void DrawFish(ICanvas canvas, Fish f, bool isPlayer)
    {
        canvas.SaveState();
        canvas.Translate(f.X, f.Y);
        // Angle is in radians; Rotate takes degrees, so pi/2 becomes 90.
        canvas.Rotate((float)(f.Angle * 180.0 / Math.PI));

        // Body is 2R long and 1.3R tall, e.g. R=20 gives a 40x26 ellipse centred on the fish
        // origin.
        float w = f.R * 2;
        float h = f.R * 1.3f;
        canvas.FillColor = f.Color;

        float tail = f.R * 0.9f;
        var path = new PathF();
        path.MoveTo(-f.R, -h * 0.35f);
        path.LineTo(-f.R, h * 0.35f);
        // Tail tip sits 0.9R behind the body's rear edge, pointing along negative X.
        path.LineTo(-f.R - tail, 0);
        path.Close();
        canvas.FillPath(path);

        canvas.FillColor = f.Color;
        canvas.FillEllipse(-f.R, -h / 2, w, h);
        if (isPlayer)
        {
            canvas.StrokeColor = Colors.White;
            canvas.StrokeSize = 3;
            canvas.DrawEllipse(-f.R, -h / 2, w, h);
        }

        canvas.FillColor = Colors.White;
        canvas.FillCircle(f.R * 0.45f, -h * 0.18f, f.R * 0.22f);
        canvas.FillColor = Colors.Black;
        canvas.FillCircle(f.R * 0.52f, -h * 0.18f, f.R * 0.11f);

        // Restores the transform so the next fish is not translated and rotated relative to this
        // one.
        canvas.RestoreState();
    }
}
