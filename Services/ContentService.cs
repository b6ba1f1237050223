using System.Net.Http.Json;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>
///   "精选音频内容"服务 v0.2.6（比照生词在线化）。
///   在线开启（@serverUrl 设了 + OnlineContentEnabled）时额外从 @GET /api/content/audio|video|articles 拉取，按 Key 合并到内置内容之后；
///   任何失败一律静默落回内置内容（如 <see cref="KidsAudioData"/>），保证"内容永远可用"无感知。
/// </summary>
public class ContentService : IContentService
{
    /// <summary>
    /// One shared client for every request; the 8-second timeout bounds how long a list waits
    /// before falling back to built-in content.
    /// </summary>
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(8) };
    private readonly ISettingsService _settings;

    public ContentService(ISettingsService settings)
    {
        _settings = settings;
    }

    public bool OnlineEnabled
    {
        get
        {
            var s = _settings.Current;
            return s.OnlineContentEnabled && !string.IsNullOrWhiteSpace(s.ServerUrl);
        }
    }

    public async Task<List<KidsAudioGroup>> GetAudioGroupsAsync()
    {
        // Built-in groups come first and win on a Key clash; a copy is taken so adding remote
        // groups never changes KidsAudioData.All.
        var groups = new List<KidsAudioGroup>(KidsAudioData.All);
        var remote = await FetchAsync("/api/content/audio");
        if (remote != null)
            foreach (var g in remote)
                if (!groups.Any(x => x.Key == g.Key)) groups.Add(ToAudioGroup(g));
        return groups;
    }

    public async Task<List<ContentGroup>> GetVideoGroupsAsync()
    {
        // The seed list is appended to directly, so VideoGroups() must hand back a list the caller
        // may change.
        var groups = KidsContentSeeds.VideoGroups();
        var remote = await FetchAsync("/api/content/video");
        if (remote != null)
            foreach (var g in remote)
                if (!groups.Any(x => x.Key == g.Key)) groups.Add(ToContentGroup(g, MediaKind.Video));
        return groups;
    }

    public async Task<List<ContentGroup>> GetArticleGroupsAsync()
    {
        var groups = KidsContentSeeds.ArticleGroups();
        var remote = await FetchAsync("/api/content/articles");
        if (remote != null)
            foreach (var g in remote)
                if (!groups.Any(x => x.Key == g.Key)) groups.Add(ToContentGroup(g, MediaKind.Article));
        return groups;
    }

    private async Task<List<ContentGroupDto>?> FetchAsync(string path)
    {
        // Offline or no server URL returns null, which callers read as "use built-in content
        // only".
        if (!OnlineEnabled) return null;
        try
        {
            var baseUrl = Normalize(_settings.Current.ServerUrl);
            if (baseUrl == null) return null;   // "填错了也别炸"
            using var resp = await _http.GetAsync(baseUrl + path);
            if (!resp.IsSuccessStatusCode) return null;
            // A JSON body of null also yields null, the same as a failed request.
            return await resp.Content.ReadFromJsonAsync<List<ContentGroupDto>>();
        }
        catch
        {
            // Any exception, including timeout, bad URL or malformed JSON, becomes null so the
            // caller never sees a network error.
            return null; // 弱网/超时/解析失败 => 静默落回内置
        }
    }

    private static string? Normalize(string? raw)
    {
        // A blank URL counts as not configured rather than as an error.
        if (string.IsNullOrWhiteSpace(raw)) return null;
        var s = raw.Trim();
        if (!s.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !s.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            s = "http://" + s; // 没写协议：默认 http（内网 IP 典型）
        return s.TrimEnd('/');
    }

    private static KidsAudioGroup ToAudioGroup(ContentGroupDto g)
    {
        var ag = new KidsAudioGroup
        {
            Key = g.Key,
            Name = g.Name,
            Emoji = g.Emoji,
            Color = g.Color,
            Desc = g.Desc,
        };
        foreach (var it in g.Items)
        {
            // Any missing or unknown AudioKind, including null, plays as Music.
            var kind = it.AudioKind switch
            {
                "Ambient" => KidsAudioKind.Ambient,
                "Speech" => KidsAudioKind.Speech,
                _ => KidsAudioKind.Music,
            };
            ag.Items.Add(new KidsAudioItem
            {
                Id = it.Id,
                GroupKey = g.Key,
                Title = it.Title,
                Emoji = it.Emoji,
                Desc = it.Desc,
                Color = g.Color,
                Kind = kind,
                FileName = it.FileName,
                AudioUrl = it.AudioUrl,
                Lines = it.Lines ?? Array.Empty<string>(),
                Locale = it.Locale,
                Loop = it.Loop,
                Hint = it.Hint,
            });
        }
        return ag;
    }

    private static ContentGroup ToContentGroup(ContentGroupDto g, MediaKind kind)
    {
        var cg = new ContentGroup
        {
            Key = g.Key,
            Name = g.Name,
            Emoji = g.Emoji,
            Color = g.Color,
            Desc = g.Desc,
            Kind = kind,
        };
        foreach (var it in g.Items)
        {
            cg.Items.Add(new ContentItem
            {
                Id = it.Id,
                GroupKey = g.Key,
                Title = it.Title,
                Emoji = it.Emoji,
                Desc = it.Desc,
                Color = g.Color,
                Hint = it.Hint,
                Kind = kind,
                Source = ContentItemSource.Online,
                VideoUrl = it.VideoUrl,
                VideoFileName = it.VideoFileName,
                NarrationLines = it.NarrationLines ?? Array.Empty<string>(),
                Body = it.Body ?? Array.Empty<string>(),
                Tags = it.Tags ?? Array.Empty<string>(),
            });
        }
        return cg;
    }

    // —— 与 Admin 端 JSON（camelCase）对齐的内部 DTO ——
    private class ContentGroupDto
    {
        public string Key { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Emoji { get; set; } = "🎵";
        public string Color { get; set; } = "#FF8A65";
        public string Desc { get; set; } = string.Empty;
        public string Kind { get; set; } = "Audio";
        public List<ContentItemDto> Items { get; set; } = new();
    }

    private class ContentItemDto
    {
        public string Id { get; set; } = string.Empty;
        public string GroupKey { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Emoji { get; set; } = "🎵";
        public string Desc { get; set; } = string.Empty;
        public string Color { get; set; } = "#FF8A65";
        public string Hint { get; set; } = string.Empty;
        public string Kind { get; set; } = "Audio";
        public string Source { get; set; } = "online";
        // 没有 [JsonPropertyName("audioKind")] —— 用默认 camelCase 自动映射（@AudioKind <-> @audioKind）
        public string? AudioKind { get; set; }           // Music / Ambient / Speech（音频类型）
        public string? FileName { get; set; }            // 音频文件名
        public string? AudioUrl { get; set; }            // 音频文件 HTTP URL
        public string? VideoUrl { get; set; }            // 视频 HTTP URL
        public string? VideoFileName { get; set; }       // 视频文件名
        public string? Locale { get; set; } = "zh";
        public string[]? Lines { get; set; }             // 音频正文
        public bool Loop { get; set; }                   // 音频循环
        public string[]? NarrationLines { get; set; }    // 视频解说
        public string[]? Body { get; set; }              // 文章正文
        public string[]? Tags { get; set; }              // 文章标签
    }
}
