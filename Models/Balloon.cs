using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Models;

public class Balloon
{
    public float X { get; set; }
    public float Y { get; set; }
    public float R { get; set; }
    /// <summary>
    /// A positive Vy means the balloon rises, measured in pixels per second.
    /// </summary>
    public float Vy { get; set; }      // 上浮速度（px/秒）
    public bool Popped { get; set; }
    /// <summary>
    /// This countdown runs only after Popped is set, for the burst animation.
    /// </summary>
    public float PopTimer { get; set; } // 破裂动画倒计时
    public Color Color { get; set; } = Colors.Red;
}
