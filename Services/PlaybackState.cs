using System.ComponentModel;

namespace KidsSafeDesktop.Services
{
    /// <summary>
    /// 视频播放状态（设备中心绑定）。
    /// </summary>
    public class PlaybackState : INotifyPropertyChanged
    {
        private bool _visible, _playing;
        private string _emoji = "🎵", _title = string.Empty;

        public bool Visible { get => _visible; set { _visible = value; OnChanged(); } }
        public string Emoji { get => _emoji; set { _emoji = value; OnChanged(); } }
        public string Title { get => _title; set { _title = value; OnChanged(); } }
        public bool Playing { get => _playing; set { _playing = value; OnChanged(); } }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// An empty property name tells bindings that every property may have changed, so one
        /// handler covers all four setters, which raise even when the value is unchanged.
        /// </summary>
        private void OnChanged() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }
}
