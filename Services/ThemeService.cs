using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using KidsSafeDesktop.Models;
using AppTheme = KidsSafeDesktop.Models.AppTheme;

namespace KidsSafeDesktop.Services;

// 可爱配色主题,内置3套(渐变、强调色、背景图)。
public class ThemeService : INotifyPropertyChanged
{
    /// <summary>
    /// Single shared instance; the constructor is private, so every page binds to the same
    /// CurrentTheme and its change events.
    /// </summary>
    public static readonly ThemeService Instance = new();

    public IReadOnlyList<AppTheme> Themes { get; }

    private AppTheme _current;
    public AppTheme CurrentTheme
    {
        get => _current;
        private set
        {
            // Reference comparison on the theme object: reselecting the current theme raises no
            // PropertyChanged, so bound views are not refreshed needlessly.
            if (_current == value) return;
            _current = value;
            OnPropertyChanged();
        }
    }

    private ThemeService()
    {
        Themes = new List<AppTheme>
        {
            new() { Id = "sunshine", Name = "暖阳", Emoji = "☀️", BackgroundFile = "theme_sunshine.png",
                HeaderGradient = MakeGradient("#FFB74D", "#FF8A65"),
                TileGradient   = MakeGradient("#FFD54F", "#FFB300"),
                Accent = Color.FromArgb("#FB8C00"), Ink = Color.FromArgb("#5D4037") },
            new() { Id = "sky", Name = "蓝天", Emoji = "🌤️", BackgroundFile = "theme_sky.png",
                HeaderGradient = MakeGradient("#4FC3F7", "#29B6F6"),
                TileGradient   = MakeGradient("#4DD0E1", "#26C6DA"),
                Accent = Color.FromArgb("#0288D1"), Ink = Color.FromArgb("#01579B") },
            new() { Id = "rainbow", Name = "彩虹", Emoji = "🌈", BackgroundFile = "theme_rainbow.png",
                HeaderGradient = MakeGradient("#FF8AB0", "#9575CD"),
                TileGradient   = MakeGradient("#FFAB91", "#F06292"),
                Accent = Color.FromArgb("#8E24AA"), Ink = Color.FromArgb("#4A148C") },
        };
        // Set the field, not the property, so construction raises no event; the saved choice is
        // applied later by Init.
        _current = Themes[0];
    }

    private static LinearGradientBrush MakeGradient(string a, string b) => new()
    {
        StartPoint = new Point(0, 0), EndPoint = new Point(1, 1),
        GradientStops = new GradientStopCollection
        {
            new GradientStop(Color.FromArgb(a), 0f),
            new GradientStop(Color.FromArgb(b), 1f),
        }
    };

    public void Init()
    {
        var settings = ServiceProvider.Get<ISettingsService>();
        // An unknown or missing saved ThemeId falls back to the first theme rather than leaving
        // the theme unchanged.
        CurrentTheme = Themes.FirstOrDefault(x => x.Id == settings.Current.ThemeId) ?? Themes[0];
    }

    public void SetTheme(string id)
    {
        var t = Themes.FirstOrDefault(x => x.Id == id);
        // Unknown ids are ignored: neither the current theme nor the saved setting changes.
        if (t == null) return;
        CurrentTheme = t;
        var settings = ServiceProvider.Get<ISettingsService>();
        settings.Current.ThemeId = id;
        // The save is started but not awaited, so SetTheme returns before the setting is written.
        settings.SaveAsync();
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}
