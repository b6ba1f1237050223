using KidsSafeDesktop.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace KidsSafeDesktop.Services;

/// <summary>
/// 故事机：从中心的故事机内容库（/api/story/*）拉取故事与分类。
/// 没登录 / 没配服务器 / 网络失败 → 列表返回空 ⇒ 调用方回落本地故事。
/// </summary>
public class StoryService : IStoryService
{
    private readonly ISettingsService _settings;
    private readonly IContentService _content;
    /// <summary>
    /// One shared client for all instances. Requests time out after 12 seconds, and a timeout lands
    /// in the catch like any other failure.
    /// </summary>
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(12) };

    public StoryService(ISettingsService settings, IContentService content)
    {
        _settings = settings;
        _content = content;
    }

    // 与题库同一条「在线可用」判定。
    public bool OnlineEnabled => _content.OnlineEnabled;

    /// <summary>
    /// Returns null when online content is off or no server is set, so every call returns empty
    /// without touching the network.
    /// </summary>
    private string? BaseUrl()
    {
        if (!OnlineEnabled) return null;
        return Normalize(_settings.Current.ServerUrl);
    }

    public async Task<List<StoryCategory>> GetCategoriesAsync()
    {
        var baseUrl = BaseUrl();
        if (baseUrl is null) return new List<StoryCategory>();
        try
        {
            var resp = await _http.GetFromJsonAsync<CategoriesResp>(baseUrl + "/api/story/types");
            var list = resp?.Categories ?? new List<StoryCategory>();
            // Emoji is filled locally after deserialising, overwriting any value in the response.
            foreach (var c in list) c.Emoji = CategoryEmoji(c.Name); // UI 字段：服务端不给 emoji，本地按分类名补上
            return list;
        }
        catch
        {
            return new List<StoryCategory>();
        }
    }

    public async Task<List<StorySummary>> GetListAsync(int typeId, int page)
    {
        var baseUrl = BaseUrl();
        if (baseUrl is null) return new List<StorySummary>();
        // Any failure, including an HTTP error status or bad JSON, yields an empty list, which
        // callers treat as "fall back to local stories".
        try { return (await _http.GetFromJsonAsync<ListResp>($"{baseUrl}/api/story/list?typeId={typeId}&page={page}"))?.Items ?? new(); }
        catch { return new List<StorySummary>(); }
    }

    public async Task<List<StorySummary>> SearchAsync(string keyword, int page)
    {
        var baseUrl = BaseUrl();
        if (baseUrl is null) return new List<StorySummary>();
        try
        {
            // The keyword is escaped because it is user text placed into a query string.
            var k = Uri.EscapeDataString(keyword);
            return (await _http.GetFromJsonAsync<ListResp>($"{baseUrl}/api/story/search?keyword={k}&page={page}"))?.Items ?? new();
        }
        catch { return new List<StorySummary>(); }
    }

    public async Task<StoryDetail?> GetDetailAsync(long storyId)
    {
        var baseUrl = BaseUrl();
        if (baseUrl is null) return null;
        // Null covers offline, failure and a missing story alike.
        try { return await _http.GetFromJsonAsync<StoryDetail>($"{baseUrl}/api/story/detail?storyId={storyId}"); }
        catch { return null; }
    }

    private static string? Normalize(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return null;
        var u = raw.Trim();
        if (!u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !u.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            u = "http://" + u;
        return u.TrimEnd('/');
    }

    // 按分类名挑一个图标，没匹配上的用默认书本。
    private static string CategoryEmoji(string name) => name switch
    {
        var n when n.Contains("睡前") => "🌙",
        var n when n.Contains("格林") => "🧚",
        var n when n.Contains("民间") => "🏮",
        var n when n.Contains("益智") => "🧩",
        var n when n.Contains("历史") => "📜",
        var n when n.Contains("寓言") => "🦊",
        var n when n.Contains("经典") => "👑",
        var n when n.Contains("成语") => "📚",
        var n when n.Contains("童话") => "🧸",
        var n when n.Contains("儿童") => "🧒",
        _ => "📖",
    };

    // /api/story/types 返回 {"categories":[...]}
    private class CategoriesResp { public List<StoryCategory> Categories { get; set; } = new(); }
    // /api/story/list | /search 返回 {"page":N,"hasMore":bool,"items":[...]}
    private class ListResp { public int Page { get; set; } public bool HasMore { get; set; } public List<StorySummary> Items { get; set; } = new(); }
}
