using System;
using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Services
{
    /// <summary>
    /// 隐私政策同意记录（跨平台 Preferences）。
    /// </summary>
    public static class PrivacyConsent
    {
        public const string CurrentVersion = "1.0";
        public const string EffectiveDate = "2026-11-04";

        private const string KeyAgreed = "privacy_agreed";
        private const string KeyVersion = "privacy_agreed_version";
        private const string KeyTime = "privacy_agreed_at";

        public static bool HasAgreed
        {
            get
            {
                try
                {
                    // Agreement counts only for CurrentVersion, so raising that constant makes
                    // everyone agree again; a storage failure reads as not agreed.
                    return Preferences.Get(KeyAgreed, false) && Preferences.Get(KeyVersion, string.Empty) == CurrentVersion;
                }
                catch { return false; }
            }
        }

        public static DateTime? AgreedAt
        {
            get
            {
                // Yields null when nothing is stored or the text does not parse; unlike HasAgreed,
                // storage errors are not caught here.
                return DateTime.TryParse(Preferences.Get(KeyTime, string.Empty), out var d) ? d : null;
            }
        }

        public static void Agree()
        {
            Preferences.Set(KeyAgreed, true);
            Preferences.Set(KeyVersion, CurrentVersion);
            // Stored as local time without an offset, in a fixed format that AgreedAt parses back.
            Preferences.Set(KeyTime, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public static void Revoke()
        {
            Preferences.Remove(KeyAgreed);
            Preferences.Remove(KeyVersion);
            Preferences.Remove(KeyTime);
        }
    }
}
