// Stand-in for WinRT's Windows.Media.Playback.MediaPlayer, MediaPlaybackSession and
// MediaPlaybackState, as a device that plays no sound: setting Source opens it (reads the WAV
// header for NaturalDuration), Position moves with the wall clock while Playing, looping starts
// over at the end, otherwise MediaEnded is raised (on a timer thread) and the player pauses there.
using System.Diagnostics;
using Windows.Foundation;
using Windows.Media.Core;

namespace Windows.Media.Playback;

public enum MediaPlaybackState
{
    None = 0,
    Opening = 1,
    Buffering = 2,
    Playing = 3,
    Paused = 4,
}

public sealed class MediaPlaybackSession
{
    private readonly MediaPlayer _player;

    internal MediaPlaybackSession(MediaPlayer player) => _player = player;

    public MediaPlaybackState PlaybackState => _player.State;
    public TimeSpan NaturalDuration => _player.Duration;

    public TimeSpan Position
    {
        get => _player.GetPosition();
        set => _player.SetPosition(value);
    }
}

public sealed class MediaPlayer : IDisposable
{
    private readonly object _gate = new();
    private MediaSource? _source;
    private int _openId;
    private bool _playWhenOpened;
    private bool _disposed;
    private TimeSpan _basePosition;
    private long _startedAt;
    private Timer? _endTimer;
    private int _timerId;

    public MediaPlayer() => PlaybackSession = new MediaPlaybackSession(this);

    public bool AutoPlay { get; set; }
    public bool IsLoopingEnabled { get; set; }
    public MediaPlaybackSession PlaybackSession { get; }

    public event TypedEventHandler<MediaPlayer, object?>? MediaEnded;

    internal MediaPlaybackState State { get; private set; }
    internal TimeSpan Duration { get; private set; }

    public MediaSource? Source
    {
        get => _source;
        set
        {
            int id;
            lock (_gate)
            {
                StopTimer();
                _source = value;
                _basePosition = TimeSpan.Zero;
                Duration = TimeSpan.Zero;
                State = value == null ? MediaPlaybackState.None : MediaPlaybackState.Opening;
                _playWhenOpened = AutoPlay;
                id = ++_openId;
            }
            if (value != null)
                _ = OpenAsync(value, id);
        }
    }

    private async Task OpenAsync(MediaSource source, int id)
    {
        TimeSpan? duration = null;
        try { duration = await source.ReadDurationAsync().ConfigureAwait(false); }
        catch { /* unreadable media fails to open */ }

        lock (_gate)
        {
            if (id != _openId || _disposed)
                return;
            // An unreadable source only sets the state back to None here. The real player raises
            // MediaFailed, and MediaOpened on success; this stub has neither event.
            if (duration == null)
            {
                State = MediaPlaybackState.None;
                return;
            }
            Duration = duration.Value;
            State = MediaPlaybackState.Paused;
            if (_playWhenOpened)
                StartLocked();
        }
    }

    public void Play()
    {
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (State == MediaPlaybackState.Opening)
                _playWhenOpened = true;
            else if (State == MediaPlaybackState.Paused)
            {
                // Play after the end starts over, as the real player does.
                if (_basePosition >= Duration)
                    _basePosition = TimeSpan.Zero;
                StartLocked();
            }
        }
    }

    public void Pause()
    {
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (State == MediaPlaybackState.Opening)
                _playWhenOpened = false;
            else if (State == MediaPlaybackState.Playing)
            {
                _basePosition = PositionLocked();
                StopTimer();
                State = MediaPlaybackState.Paused;
            }
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            _disposed = true;
            StopTimer();
            _openId++;
            _source = null;
            State = MediaPlaybackState.None;
        }
    }

    internal TimeSpan GetPosition()
    {
        lock (_gate) return PositionLocked();
    }

    internal void SetPosition(TimeSpan value)
    {
        lock (_gate)
        {
            _basePosition = value < TimeSpan.Zero ? TimeSpan.Zero : value > Duration ? Duration : value;
            if (State == MediaPlaybackState.Playing)
                StartLocked();
        }
    }

    private TimeSpan PositionLocked()
    {
        if (State != MediaPlaybackState.Playing)
            return _basePosition;
        var pos = _basePosition + Stopwatch.GetElapsedTime(_startedAt);
        return pos > Duration ? Duration : pos;
    }

    /// <summary>Starts the clock at the current base position and arms the end-of-media timer.</summary>
    private void StartLocked()
    {
        StopTimer();
        _startedAt = Stopwatch.GetTimestamp();
        State = MediaPlaybackState.Playing;
        var id = ++_timerId;
        var left = Duration - _basePosition;
        // The end of media is found only by this wall-clock timer. No audio is rendered, so
        // playback never stalls and the Buffering state, which the real session can enter, is
        // never set.
        _endTimer = new Timer(_ => OnEnd(id), null, left < TimeSpan.Zero ? TimeSpan.Zero : left, Timeout.InfiniteTimeSpan);
    }

    private void StopTimer()
    {
        _timerId++;
        _endTimer?.Dispose();
        _endTimer = null;
    }

    private void OnEnd(int id)
    {
        lock (_gate)
        {
            if (id != _timerId || State != MediaPlaybackState.Playing)
                return;
            if (IsLoopingEnabled && Duration > TimeSpan.Zero)
            {
                _basePosition = TimeSpan.Zero;
                StartLocked();
                return;
            }
            StopTimer();
            _basePosition = Duration;
            State = MediaPlaybackState.Paused;
        }
        MediaEnded?.Invoke(this, null);
    }
}
