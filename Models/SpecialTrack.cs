namespace KidsSafeDesktop.Models;

/// <summary>
/// 特需关爱的训练方向：视障、听障、社交（孤独症谱系）。
/// The track names the child's need, not the sense being trained: the Vision track holds
/// listening games, the Hearing track visual ones.
/// </summary>
public enum SpecialTrack
{
    Vision,
    Hearing,
    Social,
}
