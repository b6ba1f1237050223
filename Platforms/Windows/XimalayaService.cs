using Microsoft.Maui.ApplicationModel;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Platforms.Windows;

public class XimalayaService : IXimalayaService
{
    public async Task OpenAsync(string categoryKey)
    {
        try
        {
            // The category key is ignored; every call opens the same children's page. Errors are
            // swallowed so a missing browser cannot crash the app.
            await Browser.Default.OpenAsync("https://www.ximalaya.com/child/", BrowserLaunchMode.SystemPreferred);
        }
        catch { }
    }
}
