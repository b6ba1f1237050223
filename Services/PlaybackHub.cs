using System;

namespace KidsSafeDesktop.Services
{
    /// <summary>
    /// 当前视频播放状态（进程内单例）。
    /// 播放窗口打开时开始播放并更新；引导窗即使被覆盖到底层，
    /// 也能从这里读到「正在播放」的视频并重新带出来。
    /// </summary>
    public static class PlaybackHub
    {
        private static Action? _reopen;
        public static event EventHandler? StateChanged;

        /// <summary>
        /// An empty or null title counts as nothing playing, whatever the other fields hold.
        /// </summary>
        public static bool HasItem => !string.IsNullOrEmpty(CurrentTitle);
        public static string? CurrentEmoji { get; private set; }
        public static string? CurrentTitle { get; private set; }
        public static bool IsPlaying { get; private set; }

        /// <summary>
        /// Replaces the previous item and its reopen callback outright; only one video is tracked
        /// per process.
        /// </summary>
        public static void Set(string emoji, string title, bool playing, Action reopen)
        {
            CurrentEmoji = emoji;
            CurrentTitle = title;
            IsPlaying = playing;
            _reopen = reopen;
            // The sender is null because the hub is static; handlers may run on whichever thread
            // calls Set.
            StateChanged?.Invoke(null, EventArgs.Empty);
        }

        public static void UpdatePlaying(bool playing)
        {
            // Raises StateChanged only on an actual change, unlike Set and Clear, which always
            // raise it.
            if (IsPlaying == playing) return;
            IsPlaying = playing;
            StateChanged?.Invoke(null, EventArgs.Empty);
        }

        public static void Clear()
        {
            CurrentEmoji = null;
            CurrentTitle = null;
            IsPlaying = false;
            _reopen = null;
            StateChanged?.Invoke(null, EventArgs.Empty);
        }

        public static void Reopen()
        {
            // Does nothing after Clear or before any Set.
            _reopen?.Invoke();
        }
    }
}
