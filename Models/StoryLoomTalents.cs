namespace KidsSafeDesktop.Models;

/// <summary>
/// 成长雷达的一个维度。Key is what StoryLoomStore keeps the 0..10 value under; Accent is a hex
/// colour for the bar and the radar dot.
/// </summary>
public sealed class LoomDimension
{
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string Emoji { get; set; } = "";
    public string Accent { get; set; } = "#7B6BFF";
}

/// <summary>天赋卡：图标、名字、说明和几枚小徽章。</summary>
public sealed class LoomTalentCard
{
    public string Icon { get; set; } = "";
    public string Name { get; set; } = "";
    public string Accent { get; set; } = "#7B6BFF";
    public string Desc { get; set; } = "";
    public string[] Badges { get; set; } = Array.Empty<string>();
}
