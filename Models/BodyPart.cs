namespace KidsSafeDesktop.Models;

public class BodyPart
{
    public string Name { get; init; } = string.Empty;       // 中文名
    public string Emoji { get; init; } = "🧍";
    /// <summary>
    /// Category holds one of the fixed labels named here, written as Chinese text.
    /// </summary>
    public string Category { get; init; } = string.Empty;    // 上肢/下肢/躯干/头部/器官
    public string Description { get; init; } = string.Empty; // 一句话介绍
    public string FunFact { get; init; } = string.Empty;     // 趣味小知识
}
