/*
 * Provides do-nothing implementations of the app catalog, launcher, Ximalaya, kiosk, sound and
 * audio player services. Every async method returns an already completed task, and every void
 * method does nothing. Queries return empty or default values, so callers run without any real
 * platform behaviour.
 */
namespace KidsSafeDesktop.Services;

public class StubAppCatalogService : IAppCatalogService
{
    /// <summary>
    /// Creates a new empty list on each call, so no installed apps are ever reported.
    /// </summary>
    public Task<List<Models.AppItem>> GetInstalledAppsAsync() => Task.FromResult(new List<Models.AppItem>());
    /// <summary>
    /// Ignores the package name and always yields a null icon.
    /// </summary>
    public Task<Microsoft.Maui.Controls.ImageSource?> GetAppIconAsync(string packageName) => Task.FromResult<Microsoft.Maui.Controls.ImageSource?>(null);
}

public class StubAppLauncherService : IAppLauncherService
{
    public Task LaunchAsync(Models.AppItem app) => Task.CompletedTask;
}

public class StubXimalayaService : IXimalayaService
{
    public Task OpenAsync(string categoryKey) => Task.CompletedTask;
}

public class StubKioskService : IKioskService
{
    public Task EnterKioskAsync() => Task.CompletedTask;
    public Task BringToFrontAsync() => Task.CompletedTask;
    public Task ExitAppAsync() => Task.CompletedTask;
}

public class StubSoundService : ISoundService
{
    public void PlayClick() { }
    public void PlayCorrect() { }
    public void PlayWrong() { }
    public void PlayWin() { }
    /// <summary>
    /// The note list is ignored, and so is the pan value in PlayNotesAt.
    /// </summary>
    public void PlayNotes(IReadOnlyList<(double Freq, int Ms)> notes) { }
    public void PlayNotesAt(double pan, IReadOnlyList<(double Freq, int Ms)> notes) { }
}

public class StubAudioPlayerService : IAudioPlayerService
{
    public bool IsPlaying => false;
    public double DurationSeconds => 0;
    public double PositionSeconds => 0;
    /// <summary>
    /// Nothing in this class raises Ended, so attached handlers never run.
    /// </summary>
    public event EventHandler? Ended;
    /// <summary>
    /// The path and loop flag are discarded, so IsPlaying stays false and both durations stay zero.
    /// </summary>
    public Task SetSourceAsync(string filePath, bool loop) => Task.CompletedTask;
    public void Play() { }
    public void Pause() { }
    public void Stop() { }
    public void SeekTo(TimeSpan position) { }
}
