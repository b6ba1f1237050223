/*
 * Declares two init-only records for creative-workshop entries; every string property defaults to
 * empty rather than null, and only the agent record has a default hex accent colour.
 */
namespace KidsSafeDesktop.Models;

/// <summary>
/// 创意工坊的智能体条目：键、名称、表情与主题色。
/// </summary>
public sealed class LoomAgent
{
    public string Key { get; init; } = "";
    public string Name { get; init; } = "";
    public string Emoji { get; init; } = "";
    public string Accent { get; init; } = "#7B6BFF";
}

/// <summary>
/// 创意工坊的快捷芯片：分组、表情与显示文字。
/// </summary>
public sealed class LoomChip
{
    public string Group { get; init; } = "";
    public string Emoji { get; init; } = "";
    public string Text { get; init; } = "";
}
