namespace KidsSafeDesktop.Services;

/// <summary>本地音频播放器。</summary>
public interface IAudioPlayerService
{
    bool IsPlaying { get; }
    double DurationSeconds { get; }
    double PositionSeconds { get; }
    event EventHandler? Ended;
    Task SetSourceAsync(string filePath, bool loop);
    void Play();
    void Pause();
    void Stop();
    void SeekTo(TimeSpan position);
}
