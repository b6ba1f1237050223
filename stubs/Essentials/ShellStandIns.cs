// Stand-in for MAUI Essentials' Browser, Launcher and Share on Windows, which hand an address or
// file to the system shell. There is no shell here: each prints what it was asked to open or
// share and reports success.
namespace KidsSafeDesktop.Stubs;

internal sealed class BrowserStandIn : IBrowser
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        ArgumentNullException.ThrowIfNull(uri);
        Console.WriteLine($"[Browser] open {uri.OriginalString} ({options?.LaunchMode ?? BrowserLaunchMode.SystemPreferred})");
        return Task.FromResult(true);
    }
}

internal sealed class LauncherStandIn : ILauncher
{
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri is { IsAbsoluteUri: true });

    public Task<bool> OpenAsync(Uri uri)
    {
        ArgumentNullException.ThrowIfNull(uri);
        Console.WriteLine($"[Launcher] open {uri.OriginalString}");
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        ArgumentNullException.ThrowIfNull(request?.File);
        Console.WriteLine($"[Launcher] open file {request.File.FullPath}");
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => uri is { IsAbsoluteUri: true } ? OpenAsync(uri) : Task.FromResult(false);
}

internal sealed class ShareStandIn : IShare
{
    public Task RequestAsync(ShareTextRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        Console.WriteLine($"[Share] {request.Title}: {request.Text} {request.Uri}".TrimEnd());
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareFileRequest request)
    {
        ArgumentNullException.ThrowIfNull(request?.File);
        Console.WriteLine($"[Share] {request.Title}: file {request.File.FullPath}");
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareMultipleFilesRequest request)
    {
        ArgumentNullException.ThrowIfNull(request?.Files);
        Console.WriteLine($"[Share] {request.Title}: files {string.Join(", ", request.Files.Select(f => f.FullPath))}");
        return Task.CompletedTask;
    }
}
