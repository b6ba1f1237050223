using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>故事屋：分类、列表、搜索与正文（家长端服务器）。</summary>
public interface IStoryService
{
    bool OnlineEnabled { get; }
    Task<List<StoryCategory>> GetCategoriesAsync();
    Task<List<StorySummary>> GetListAsync(int typeId, int page);
    Task<List<StorySummary>> SearchAsync(string keyword, int page);
    Task<StoryDetail?> GetDetailAsync(long storyId);
}
