using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Models;

/// <summary>课堂朗读音色风格：基频与句间停顿比例。</summary>
public sealed record VoiceStyle(
    string Key,
    string Name,
    string Emoji,
    float Pitch,
    float GapScale,
    string Desc);
