namespace KidsSafeDesktop.Services;

/// <summary>喜马拉雅儿童频道。</summary>
public interface IXimalayaService
{
    Task OpenAsync(string categoryKey);
}
