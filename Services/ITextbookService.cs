using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>电子课本：书架与逐页图片（带本机缓存）。</summary>
public interface ITextbookService
{
    bool OnlineEnabled { get; }
    Task<TextbookShelf?> GetShelfAsync(bool force = false);
    string? CoverUrl(Textbook book);
    Task<string?> GetPageAsync(Textbook book, int page);
    void Prefetch(Textbook book, int page);
    (int books, int pages, long bytes) CacheStats();
}
