namespace KidsSafeDesktop.Models;

/// <summary>
/// 故事机的一个分类（/api/story/types）。Emoji is not sent by the server; StoryService fills it
/// from the name.
/// </summary>
public class StoryCategory
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Emoji { get; set; } = "📖";
}

/// <summary>故事列表里的一项（/api/story/list、/api/story/search）。</summary>
public class StorySummary
{
    public long Id { get; set; }
    public string Title { get; set; } = string.Empty;
    /// <summary>分类名。</summary>
    public string Type { get; set; } = string.Empty;
    /// <summary>阅读时长，服务端给好的文字（如「3 分钟」）。</summary>
    public string ReadTime { get; set; } = string.Empty;
    public string ShortDesc { get; set; } = string.Empty;
}

/// <summary>
/// 一篇故事的正文（/api/story/detail）。Content holds one paragraph per line.
/// </summary>
public class StoryDetail
{
    public string Type { get; set; } = string.Empty;
    public string ReadTime { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
}
