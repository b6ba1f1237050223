namespace KidsSafeDesktop.Services;

/// <summary>儿童模式（全屏置顶）与退出。</summary>
public interface IKioskService
{
    Task EnterKioskAsync();
    Task BringToFrontAsync();
    Task ExitAppAsync();
}
