using KidsSafeDesktop.Models;
using Microsoft.Maui.Storage;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace KidsSafeDesktop.Services;

/// <summary>
/// 智慧课本：先从中心拉书架清单（带缓存），课本图逐页按需拉取并缓存到本机，
/// 已缓存的页不再走网络。图片是中心已经渲染好切好的 JPEG，客户端原样显示。
/// </summary>
public sealed class TextbookService : ITextbookService
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

    // 图片在中心是不可变 URL，缓存不需要失效；清单需要，TTL 之后重拉一次看有没有新书。
    private static readonly TimeSpan ShelfTtl = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Case-insensitive matching lets camelCase server JSON bind to PascalCase models.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNameCaseInsensitive = true };

    private readonly ISettingsService _settings;
    private TextbookShelf? _shelf;
    private readonly object _gate = new();
    private readonly HashSet<string> _inflight = new();
    private DateTime _shelfAt = DateTime.MinValue;

    public TextbookService(ISettingsService settings) => _settings = settings;

    public bool OnlineEnabled
    {
        get
        {
            var s = _settings.Current;
            return s.OnlineContentEnabled && !string.IsNullOrWhiteSpace(s.ServerUrl);
        }
    }

    public async Task<TextbookShelf?> GetShelfAsync(bool force = false)
    {
        lock (_gate)
        {
            // Returns the memory copy while fresh. The lock only guards this read, so concurrent
            // callers past it may each fetch.
            if (!force && _shelf is not null && DateTime.UtcNow - _shelfAt < ShelfTtl) return _shelf;
        }
        var baseUrl = BaseUrl();
        if (baseUrl is not null && OnlineEnabled)
        {
            try
            {
                var shelf = await Http.GetFromJsonAsync<TextbookShelf>($"{baseUrl}/api/books", JsonOpts);
                // A shelf with no editions is treated as a failed fetch and falls through to the
                // disk copy.
                if (shelf is not null && shelf.Editions is { Count: > 0 })
                {
                    lock (_gate) { _shelf = shelf; _shelfAt = DateTime.UtcNow; }
                    await SaveShelfCopyAsync(shelf);
                    return shelf;
                }
            }
            catch { /* 网路失败就用本机存的那一份 */ }
        }
        var copy = await LoadShelfCopyAsync();
        if (copy is not null)
        {
            // The backdated timestamp makes a disk copy count as fresh for only one minute, so the
            // network is retried soon.
            lock (_gate) { _shelf = copy; _shelfAt = DateTime.UtcNow - ShelfTtl + TimeSpan.FromMinutes(1); }
        }
        // With no disk copy, this falls back to whatever stale shelf is in memory, possibly null.
        return copy ?? _shelf;
    }

    private static string ShelfCopyPath =>
        Path.Combine(FileSystem.AppDataDirectory, "textbooks", "shelf.json");

    private static async Task SaveShelfCopyAsync(TextbookShelf shelf)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ShelfCopyPath)!);
            await File.WriteAllTextAsync(ShelfCopyPath, JsonSerializer.Serialize(shelf, JsonOpts));
        }
        catch { }
    }

    private static async Task<TextbookShelf?> LoadShelfCopyAsync()
    {
        try
        {
            if (!File.Exists(ShelfCopyPath)) return null;
            return JsonSerializer.Deserialize<TextbookShelf>(await File.ReadAllTextAsync(ShelfCopyPath), JsonOpts);
        }
        catch { return null; }
    }

    public string? CoverUrl(Textbook book)
    {
        var baseUrl = BaseUrl();
        return baseUrl is null || string.IsNullOrEmpty(book.Cover) ? null : baseUrl + book.Cover;
    }

    private static string PagePath(string id, int page) =>
        Path.Combine(FileSystem.AppDataDirectory, "textbooks", id, $"page-{page:0000}.jpg");

    // 课本页只能落在本机 textbooks 目录之内。
    private static bool IsUnderTextbookRoot(string path)
    {
        // Compares against the full root path plus a trailing separator, so an id containing ".."
        // or a sibling like "textbooks2" is rejected.
        var root = Path.GetFullPath(Path.Combine(FileSystem.AppDataDirectory, "textbooks"))
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }

    public async Task<string?> GetPageAsync(Textbook book, int page)
    {
        var path = PagePath(book.Id, page);
        if (!IsUnderTextbookRoot(path)) return null;
        // Files of 1 KB or less are treated as invalid and fetched again.
        if (File.Exists(path) && new FileInfo(path).Length > 1024) return path;

        var baseUrl = BaseUrl();
        if (baseUrl is null || !OnlineEnabled) return null;
        var url = $"{baseUrl}/books/pages/{book.Id}/page-{page:0000}.jpg";

        var key = $"{book.Id}:{page}";
        // A page already downloading returns null instead of waiting, so callers must tolerate a
        // miss and retry.
        lock (_gate) { if (!_inflight.Add(key)) return null; } // 同一页并发只下一次
        try
        {
            var bytes = await Http.GetByteArrayAsync(url);
            if (bytes.Length < 1024) return null;
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Writes to a temp file and then moves it, so readers never see a half-written page at
            // the final path.
            var tmp = path + ".tmp";
            await File.WriteAllBytesAsync(tmp, bytes);
            File.Move(tmp, path, overwrite: true);
            return path;
        }
        catch { return null; }
        finally { lock (_gate) { _inflight.Remove(key); } }
    }

    public void Prefetch(Textbook book, int page)
    {
        if (!OnlineEnabled) return;
        // Prefetches only the neighbouring pages within 1..Pages. Downloads run in the background
        // and are not awaited.
        foreach (var p in new[] { page + 1, page - 1 })
        {
            if (p < 1 || p > book.Pages) continue;
            if (File.Exists(PagePath(book.Id, p))) continue;
            _ = Task.Run(async () => { try { await GetPageAsync(book, p); } catch { } });
        }
    }

    public (int books, int pages, long bytes) CacheStats()
    {
        try
        {
            var root = Path.Combine(FileSystem.AppDataDirectory, "textbooks");
            if (!Directory.Exists(root)) return (0, 0, 0);
            int books = 0, pages = 0; long bytes = 0;
            foreach (var dir in Directory.EnumerateDirectories(root))
            {
                // Only directories containing page files count as cached books.
                var files = Directory.GetFiles(dir, "page-*.jpg");
                if (files.Length == 0) continue;
                books++; pages += files.Length;
                foreach (var f in files) { try { bytes += new FileInfo(f).Length; } catch { } }
            }
            return (books, pages, bytes);
        }
        catch { return (0, 0, 0); }
    }

    /// <summary>
    /// Unlike StoryService, this does not check OnlineEnabled, so CoverUrl works offline.
    /// GetPageAsync checks it separately.
    /// </summary>
    private string? BaseUrl()
    {
        var raw = _settings.Current.ServerUrl;
        if (string.IsNullOrWhiteSpace(raw)) return null;
        var u = raw.Trim();
        if (!u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !u.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            u = "http://" + u;
        return u.TrimEnd('/');
    }
}
