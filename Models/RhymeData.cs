using System.Collections.Generic;

namespace KidsSafeDesktop.Models;

/// <summary>
/// 子页面展示的一首韵语（儿歌 / 三字经 / 百家姓）。
/// Kind 控制如何渲染，默认为 verse。
/// </summary>
public class RhymeItem
{
    /// <summary>
    /// Kind is a plain string and defaults to "verse"; which of Verse, Lines or Grid is read
    /// depends on it.
    /// </summary>
    public string Title { get; init; } = "";
    public string Kind { get; init; } = "verse";
    public string? Verse { get; init; }
    public List<string>? Lines { get; init; }
    public List<List<string>>? Grid { get; init; }
    /// <summary>
    /// Span defaults to 9.
    /// </summary>
    public int Span { get; init; } = 9;
}

/// <summary>
/// 子页面里的一个分类（儿歌 / 三字经 / 百家姓）：emoji + 标题，再接一组内容。
/// </summary>
public class RhymeTopic
{
    /// <summary>
    /// Defaults let a topic render even when only Items is supplied.
    /// </summary>
    public string Emoji { get; init; } = "📚";
    public string Title { get; init; } = string.Empty;
    public string Color { get; init; } = "#7E57C2";
    public List<RhymeItem> Items { get; init; } = new();
}
