namespace KidsSafeDesktop.Models;

/// <summary>打地鼠：一只地鼠（在哪个孔、当前状态、剩余时间）。</summary>
public class Mole
{
    /// <summary>
    /// X, Y and R are in drawing units and define the hit circle.
    /// </summary>
    public float X { get; set; }      // 中心.x
    public float Y { get; set; }      // 中心.y
    public float R { get; set; }      // 半径
    /// <summary>
    /// States only move 0 to 1 to 2; any other value has no meaning here.
    /// </summary>
    public int State { get; set; }     // 0 隐 / 1 上 / 2 被打中
    /// <summary>
    /// Seconds remaining in state 1 or 2.
    /// </summary>
    public float Timer { get; set; }   // 上 / 被打中剩余时间
}
