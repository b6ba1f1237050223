using System;
using KidsSafeDesktop.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Pages;

public class WhackMoleDrawable : IDrawable
{
    public WhackMoleGameViewModel? Vm { get; set; }
    public float Width { get; set; }
    public float Height { get; set; }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // Brush points are relative, so (0,0) to (0,1) runs top to bottom whatever the size.
        var bg = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };
        bg.GradientStops.Add(new GradientStop(Colors.LightGreen, 0));
        bg.GradientStops.Add(new GradientStop(Color.FromArgb("#A5D6A7"), 1));
        canvas.SetFillPaint(bg, dirtyRect);
        canvas.FillRectangle(dirtyRect);

        // Without a view model only the background is drawn.
        if (Vm == null) return;

        foreach (var m in Vm.Moles)
        {
            DrawHoleAndMole(canvas, m);
        }
    }

    private static void DrawHoleAndMole(ICanvas canvas, Models.Mole m)
    {
        canvas.FillColor = Color.FromArgb("#6D4C41");
        // The outer rim is centred on X, Y and is 3 R wide by 1.1 R tall, so R = 40 gives 120 by
        // 44.
        canvas.FillEllipse(m.X - m.R * 1.5f, m.Y - m.R * 0.55f, m.R * 3f, m.R * 1.1f);
        canvas.FillColor = Color.FromArgb("#3E2723");
        canvas.FillEllipse(m.X - m.R * 1.15f, m.Y - m.R * 0.32f, m.R * 2.3f, m.R * 0.7f);

        // State 0 shows only the hole.
        if (m.State == 0) return;

        // The head centre is raised 0.55 R above the hole centre, so it overlaps the dark inner
        // ellipse. With R = 40 it sits 22 units higher.
        float cx = m.X, cy = m.Y - m.R * 0.55f;
        canvas.FillColor = Color.FromArgb("#8D6E63");
        canvas.FillCircle(cx, cy, m.R * 0.95f);
        canvas.FillColor = Color.FromArgb("#D7CCC8");
        canvas.FillEllipse(cx - m.R * 0.5f, cy - m.R * 0.1f, m.R * 1f, m.R * 0.9f);
        canvas.FillColor = Colors.White;
        canvas.FillCircle(cx - m.R * 0.35f, cy - m.R * 0.25f, m.R * 0.24f);
        canvas.FillCircle(cx + m.R * 0.35f, cy - m.R * 0.25f, m.R * 0.24f);
        canvas.FillColor = Colors.Black;
        canvas.FillCircle(cx - m.R * 0.35f, cy - m.R * 0.25f, m.R * 0.11f);
        canvas.FillCircle(cx + m.R * 0.35f, cy - m.R * 0.25f, m.R * 0.11f);
        canvas.FillColor = Color.FromArgb("#F06292");
        canvas.FillCircle(cx, cy + m.R * 0.12f, m.R * 0.15f);

        if (m.State == 2)
        {
            canvas.FillColor = Color.FromArgb("#FFD54F");
            for (int k = 0; k < 8; k++)
            {
                float a = k * MathF.PI / 4f;
                // Eight dots at 45 degree steps sit 1.25 R from the head centre; the sine is
                // subtracted because canvas y grows downward.
                canvas.FillCircle(cx + MathF.Cos(a) * m.R * 1.25f, cy - MathF.Sin(a) * m.R * 1.25f, m.R * 0.17f);
            }
        }
    }
}
