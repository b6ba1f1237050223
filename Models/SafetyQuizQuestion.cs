namespace KidsSafeDesktop.Models;

/// <summary>安全知识题目（选择题，用于安全答题技能）。</summary>
public class SafetyQuizQuestion
{
    /// <summary>题目表情。</summary>
    public string Emoji { get; init; } = "🛡️";

    /// <summary>题目分类（如 交通安全）。</summary>
    public string Category { get; init; } = "通用";

    /// <summary>题干。</summary>
    public string Question { get; init; } = string.Empty;

    /// <summary>选项（通常为 3 个）。</summary>
    public List<string> Options { get; init; } = new();

    /// <summary>正确答案下标（0 起）。</summary>
    public int CorrectIndex { get; init; }

    /// <summary>答题后的小提示（用通俗方式解释为什么对）。</summary>
    public string Explain { get; init; } = string.Empty;
}
