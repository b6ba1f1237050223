using System.Security.Cryptography;
using System.Text.Json;
using KidsSafeDesktop.Models;
using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Services;

/// <summary>
/// 孩子设置：整个程序共用一份 <see cref="ChildSettings"/>。
///   · 数据落应用私有目录 <c>settings_v1.json</c>，先写临时文件再替换
///   · 家长密码只存 PBKDF2-SHA256（100k 次）+ 随机 salt 的哈希，<b>不</b>记明文
/// </summary>
public class SettingsService : ISettingsService
{
    private const int Iterations = 100_000;
    private const int SaltBytes = 16;
    private const int HashBytes = 32;
    /// <summary>PinHash is "pbkdf2$iterations$salt$hash", salt and hash in Base64.</summary>
    private const string HashScheme = "pbkdf2";

    private static readonly JsonSerializerOptions Opts = new() { WriteIndented = true };

    private static string FilePath =>
        Path.Combine(FileSystem.AppDataDirectory, "settings_v1.json");

    /// <summary>
    /// Load and save run one at a time in call order, so a save that was started but not awaited
    /// is on disk before a later load reads the file.
    /// </summary>
    private readonly object _gate = new();

    /// <summary>
    /// Size and write time of the file as last read or written here; a load only replaces Current
    /// when the file changed since, so edits not yet saved are kept.
    /// </summary>
    private (long Length, DateTime WrittenUtc) _stamp;

    public ChildSettings Current { get; private set; } = new();

    public bool HasPin => !string.IsNullOrEmpty(Current.PinHash);

    public Task LoadAsync()
    {
        lock (_gate)
        {
            try
            {
                var file = new FileInfo(FilePath);
                // No file yet (first run) keeps the defaults; an unreadable file keeps what is in
                // memory rather than wiping the PIN and limits.
                if (!file.Exists) return Task.CompletedTask;
                var stamp = (file.Length, file.LastWriteTimeUtc);
                if (stamp == _stamp) return Task.CompletedTask;
                var json = File.ReadAllText(file.FullName);
                var loaded = string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize<ChildSettings>(json, Opts);
                if (loaded is not null)
                {
                    Normalize(loaded);
                    Current = loaded;
                }
                _stamp = stamp;
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[SettingsService.Load] {ex}"); }
        }
        return Task.CompletedTask;
    }

    public Task SaveAsync()
    {
        lock (_gate)
        {
            try
            {
                var dir = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                var tmp = FilePath + ".tmp";
                // Writing to a temp file and then replacing the target means a crash mid-write
                // leaves the old file intact.
                File.WriteAllText(tmp, JsonSerializer.Serialize(Current, Opts));
                File.Move(tmp, FilePath, true);
                var file = new FileInfo(FilePath);
                _stamp = (file.Length, file.LastWriteTimeUtc);
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[SettingsService.Save] {ex}"); }
        }
        return Task.CompletedTask;
    }

    /// <summary>An empty PIN clears it, so HasPin turns false.</summary>
    public void SetPin(string pin)
    {
        if (string.IsNullOrEmpty(pin))
        {
            Current.PinHash = string.Empty;
            return;
        }
        var salt = RandomNumberGenerator.GetBytes(SaltBytes);
        Current.PinHash = string.Join('$', HashScheme, Iterations.ToString(),
            Convert.ToBase64String(salt), Convert.ToBase64String(Derive(pin, salt, Iterations)));
    }

    /// <summary>False when no PIN is set; callers check HasPin first.</summary>
    public bool VerifyPin(string pin)
    {
        var parts = (Current.PinHash ?? string.Empty).Split('$');
        if (parts.Length != 4 || parts[0] != HashScheme || !int.TryParse(parts[1], out var iterations) || iterations <= 0)
            return false;
        byte[] salt, stored;
        try
        {
            salt = Convert.FromBase64String(parts[2]);
            stored = Convert.FromBase64String(parts[3]);
        }
        catch { return false; }
        // Constant-time comparison so the time taken does not show how many bytes matched.
        return CryptographicOperations.FixedTimeEquals(Derive(pin ?? string.Empty, salt, iterations), stored);
    }

    private static byte[] Derive(string pin, byte[] salt, int iterations) =>
        Rfc2898DeriveBytes.Pbkdf2(
            System.Text.Encoding.UTF8.GetBytes(pin),
            salt,
            iterations,
            HashAlgorithmName.SHA256,
            HashBytes);

    /// <summary>A file with "null" lists (hand-edited or from an older version) reads as empty lists.</summary>
    private static void Normalize(ChildSettings s)
    {
        s.PinHash ??= string.Empty;
        s.AllowedApps ??= new();
        s.AllowedSites ??= new();
        s.EnabledGames ??= new();
        s.HighScores ??= new();
        s.AccountId ??= string.Empty;
        s.ServerUrl ??= string.Empty;
        s.ServerToken ??= string.Empty;
    }
}
