using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>听一听：音频 / 视频 / 文章分组（内置 + 家长端服务器）。</summary>
public interface IContentService
{
    bool OnlineEnabled { get; }
    Task<List<KidsAudioGroup>> GetAudioGroupsAsync();
    Task<List<ContentGroup>> GetVideoGroupsAsync();
    Task<List<ContentGroup>> GetArticleGroupsAsync();
}
