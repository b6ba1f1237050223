using System.Collections.Generic;

namespace KidsSafeDesktop.Models
{
    /// <summary>家长端通过 PIN 远程下发的可控内容配置。</summary>
    public class RemoteProfile
    {
        /// <summary>
        /// This is off by default, so online content stays disabled until a pushed profile turns it
        /// on.
        /// </summary>
        public bool OnlineContentEnabled { get; set; }
        /// <summary>
        /// A profile that omits this value keeps 60 minutes.
        /// </summary>
        public int DailyLimitMinutes { get; set; } = 60;
        public bool GamesEnabled { get; set; } = true;
        /// <summary>
        /// These start empty rather than null, so readers can enumerate them without a null check.
        /// </summary>
        public List<string> EnabledGames { get; set; } = new();
        public List<RemoteApp> AllowedApps { get; set; } = new();
        public string ThemeId { get; set; } = "sunshine";
        public string Nickname { get; set; } = "小朋友";
        public string WeatherCity { get; set; } = "auto";
        public string XimalayaDefaultCategory { get; set; } = "story";
    }

    public class RemoteApp
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Optional fields, so null is valid and consumers must handle its absence.
        /// </summary>
        public string? PackageName { get; set; }
        public string? LaunchTarget { get; set; }
        public string? Emoji { get; set; }
        public string? AccentColor { get; set; }
    }
}
