/*
 * Keeps a diary PIN lock as one JSON record in Preferences, holding the salt, derived hash, hint,
 * failure count and lockout end time. The getters, SetHint and Verify reload that record on each
 * call, and the methods that change it write the whole record back, so nothing is cached between
 * calls. SetPin builds a fresh record. Verify checks the lockout, derives a key from the entered
 * PIN, compares it, then updates the count and lockout. Unreadable data falls back to an empty
 * record, which reads as no PIN set.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Services;

/// <summary>单次 PIN 试判结果（保险柜锁）。</summary>
public enum DiaryUnlockResult
{
    Ok,
    Wrong,
    Locked,
    NotSet
}

/// <summary>
/// 日记保险柜锁。
///   · PBKDF2-SHA256（100k 次）+ 16 字节随机 salt 哈希落本地 Preferences（@diary_lock_v1）<b>不</b>记明文
///   · 试错递减：5 次失败锁 60s / 8 次 180s / 12 次 300s
/// </summary>
public static class DiaryLock
{
    private const string Key = "diary_lock_v1";
    private const int Iterations = 100_000;
    private const int SaltBytes = 16;
    private const int HashBytes = 32;

    private sealed class State
    {
        public string Salt { get; set; } = string.Empty;
        public string Hash { get; set; } = string.Empty;
        public string Hint { get; set; } = string.Empty;
        public int Fails { get; set; }
        public long LockedUntilTicks { get; set; }
    }

    private static State Load()
    {
        try
        {
            var raw = Preferences.Get(Key, string.Empty);
            if (string.IsNullOrWhiteSpace(raw)) return new State();
            // A blank value, a null result or any exception gives an empty State, whose empty Hash
            // makes IsSet false.
            return JsonSerializer.Deserialize<State>(raw) ?? new State();
        }
        catch { return new State(); }
    }

    private static void Save(State s)
    {
        // Write errors are swallowed, so a failed save leaves the previous failure count and
        // lockout in place.
        try { Preferences.Set(Key, JsonSerializer.Serialize(s)); } catch { }
    }

    /// <summary>是否已设 PIN（有 hash 即视作已上锁）。</summary>
    public static bool IsSet => Load().Hash.Length > 0;

    public static string Hint => Load().Hint;

    /// <summary>当前剩余秒数（<=0 未锁）。</summary>
    public static int RemainingLockSeconds
    {
        get
        {
            var s = Load();
            if (s.LockedUntilTicks <= 0) return 0;
            // The ticks are read as UTC to match the UtcNow-based value stored by Verify.
            var left = new DateTime(s.LockedUntilTicks, DateTimeKind.Utc) - DateTime.UtcNow;
            // Rounding up means 0.2 s left reports 1, never 0, while still locked.
            return left.TotalSeconds <= 0 ? 0 : (int)Math.Ceiling(left.TotalSeconds);
        }
    }

    public static int Fails => Load().Fails;

    /// <summary>
    /// Only ASCII digits pass; SetPin does not call this, so callers must check first.
    /// </summary>
    public static bool IsFourDigits(string? pin) => pin != null && pin.Length == 4 && pin.All(c => c is >= '0' and <= '9');

    public static void SetPin(string pin, string hint = "")
    {
        // A new random salt on every set means the same PIN stores a different hash each time.
        var salt = RandomNumberGenerator.GetBytes(SaltBytes);
        var s = new State
        {
            Salt = Convert.ToBase64String(salt),
            Hash = Convert.ToBase64String(Derive(pin, salt)),
            Hint = (hint ?? string.Empty).Trim(),
            Fails = 0,
            LockedUntilTicks = 0,
        };
        Save(s);
    }

    /// <summary>改/补锁片提示词（选做）。</summary>
    public static void SetHint(string hint)
    {
        var s = Load();
        // Without a PIN there is no record to attach a hint to, so nothing is saved.
        if (s.Hash.Length == 0) return;
        s.Hint = (hint ?? string.Empty).Trim();
        Save(s);
    }

    public static DiaryUnlockResult Verify(string pin, out int remainingSeconds)
    {
        var s = Load();
        remainingSeconds = 0;
        if (s.Hash.Length == 0) return DiaryUnlockResult.NotSet;

        if (s.LockedUntilTicks > 0)
        {
            var left = new DateTime(s.LockedUntilTicks, DateTimeKind.Utc) - DateTime.UtcNow;
            if (left.TotalSeconds > 0)
            {
                remainingSeconds = (int)Math.Ceiling(left.TotalSeconds);
                return DiaryUnlockResult.Locked;
            }
            // Once the lockout ends the fail count stands, so later failures reach the next tier.
            s.LockedUntilTicks = 0;
        }

        byte[] salt, stored;
        // Corrupt Base64 returns Wrong without counting a failure or saving.
        try
        {
            salt = Convert.FromBase64String(s.Salt);
            stored = Convert.FromBase64String(s.Hash);
        }
        catch { return DiaryUnlockResult.Wrong; }

        var calc = Derive(pin, salt);
        // The comparison takes the same time wherever the bytes differ, and unequal lengths give
        // false.
        if (CryptographicOperations.FixedTimeEquals(calc, stored))
        {
            s.Fails = 0;
            s.LockedUntilTicks = 0;
            Save(s);
            return DiaryUnlockResult.Ok;
        }

        // For example, the fifth wrong PIN makes Fails 5 and sets a 60 s lock. While locked,
        // Verify returns early, so failures do not rise.
        s.Fails++;
        // Failures 1–4 have no wait; the 5th to 7th wait 60 s, the 8th to 11th 180 s, and the
        // 12th or later 300 s.
        var wait = s.Fails >= 12 ? 300 : s.Fails >= 8 ? 180 : s.Fails >= 5 ? 60 : 0;
        if (wait > 0)
        {
            s.LockedUntilTicks = DateTime.UtcNow.AddSeconds(wait).Ticks;
            remainingSeconds = wait;
        }
        Save(s);
        return DiaryUnlockResult.Wrong;
    }

    /// <summary>重置锁（清 PIN + 提示 + 试错计数）。</summary>
    public static void Reset() => Save(new State());

    /// <summary>
    /// A null PIN is hashed as an empty string, and the result is 32 bytes.
    /// </summary>
    private static byte[] Derive(string pin, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(
            System.Text.Encoding.UTF8.GetBytes(pin ?? string.Empty),
            salt,
            Iterations,
            HashAlgorithmName.SHA256,
            HashBytes);
}
