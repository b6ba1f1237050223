using KidsSafeDesktop.Services;
using System;
using System.IO;
using System.Threading.Tasks;

#nullable enable

namespace KidsSafeDesktop.Platforms.Windows;

public class WindowsAudioPlayerService : IAudioPlayerService
{
    private readonly global::Windows.Media.Playback.MediaPlayer _player = new()
    {
        AutoPlay = false
    };

    private double _duration;

    public WindowsAudioPlayerService()
    {
        _player.MediaEnded += (_, __) =>
        {
            Ended?.Invoke(this, EventArgs.Empty);
        };
    }

    public bool IsPlaying => _player.PlaybackSession?.PlaybackState == global::Windows.Media.Playback.MediaPlaybackState.Playing;
    public double DurationSeconds => _duration;
    public double PositionSeconds => _player.PlaybackSession?.Position.TotalSeconds ?? 0;

    public async Task SetSourceAsync(string filePath, bool loop)
    {
        // Pauses the previous source before replacing it, so two tracks never overlap.
        Stop();

        // ✅ 支持 HTTP(S) URL 作为音乐源
        global::Windows.Media.Core.MediaSource source;
        if (IsHttp(filePath))
        {
            source = global::Windows.Media.Core.MediaSource.CreateFromUri(new System.Uri(filePath));
        }
        else
        {
            // Checked up front so a missing file surfaces as FileNotFoundException rather than a
            // WinRT error.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("音频文件不存在", filePath);
            }

            var file = await global::Windows.Storage.StorageFile
                .GetFileFromPathAsync(filePath)
                .AsTask()
                .ConfigureAwait(false);

            if (file == null)
            {
                throw new InvalidOperationException($"无法打开音频文件：{filePath}");
            }

            source = global::Windows.Media.Core.MediaSource.CreateFromStorageFile(file);
        }

        // Reset so a failed probe reports 0 instead of the previous track's length.
        _duration = 0;
        _player.IsLoopingEnabled = loop;
        _player.Source = source;

        // NaturalDuration is filled asynchronously after Source is set; polling 20 times at 50 ms
        // waits up to about 1 s, after which DurationSeconds stays 0.
        const int maxAttempts = 20;
        for (var i = 0; i < maxAttempts; i++)
        {
            _duration = _player.PlaybackSession?.NaturalDuration.TotalSeconds ?? 0;
            if (_duration > 0)
            {
                break;
            }

            await Task.Delay(50).ConfigureAwait(false);
        }
    }

    private static bool IsHttp(string? s) =>
        !string.IsNullOrEmpty(s) &&
        (s.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
         || s.StartsWith("https://", StringComparison.OrdinalIgnoreCase));

    public void Play() => _player.Play();

    public void Pause() => _player.Pause();

    /// <summary>
    /// Pauses rather than resets position; a player with no loaded media (state None) is left
    /// alone, and failures are ignored.
    /// </summary>
    public void Stop()
    {
        try
        {
            if (_player.PlaybackSession?.PlaybackState != global::Windows.Media.Playback.MediaPlaybackState.None)
            {
                _player.Pause();
            }
        }
        catch
        {
        }
    }

    public void SeekTo(TimeSpan position)
    {
        try
        {
            if (_player.PlaybackSession is null)
            {
                return;
            }

            // No clamping: the value is passed to the session as given.
            _player.PlaybackSession.Position = position;
        }
        catch
        {
        }
    }

    public event EventHandler? Ended;
}
