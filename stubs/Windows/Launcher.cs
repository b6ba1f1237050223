// Stand-in for WinRT's Windows.System.Launcher: there is no shell to hand the address to here,
// so it prints the address it was asked to open and reports success.
using Windows.Foundation;

namespace Windows.System;

public static class Launcher
{
    public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
    {
        ArgumentNullException.ThrowIfNull(uri);
        Console.WriteLine($"[Launcher] open {uri.OriginalString}");
        return AsyncInfo.Run(() => Task.FromResult(true));
    }
}
