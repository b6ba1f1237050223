namespace KidsSafeDesktop.Models;

/// <summary>听一听里的图文 / 视频内容。</summary>
public enum MediaKind
{
    Article,
    Video,
}

/// <summary>
/// 音频条目的种类：朗读（TTS 读 Lines）、环境声（循环播放）、音乐。
/// </summary>
public enum KidsAudioKind
{
    Speech,
    Ambient,
    Music,
}

/// <summary>内容来源：内置的离线内容，或家长服务器下发的在线内容。</summary>
public enum ContentItemSource
{
    Offline,
    Online,
}
