using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using KidsSafeDesktop.Models;
using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 把本地 MP3 故事音频(<c>Assets/Audio/</c>)释放到
/// 本地 <c>AppDataDirectory/audio/</c>。
/// 语音故事的播放路径是 <c>file:///...</c>，所以必须落到文件系统里。
/// 资源清单见 <see cref="KidsAudioData.ResourceFiles"/>。
/// </summary>
public static class KidsAudioAssets
{
    /// <summary>
    /// Package file names are relative, so a leading slash would make the lookup fail.
    /// </summary>
    private const string AssetPrefix = "Audio/";    // 注意：不能加前导 "/"
    private const string Folder = "audio";
    private const string Version = "1";     // 改了音频文件随哨兵递增即可触发重新释放

    /// <summary>
    /// Serialises extraction so concurrent callers do not write the same files at once.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);

    public static string RootPath => Path.Combine(FileSystem.AppDataDirectory, Folder);
    private static string VersionFilePath => Path.Combine(RootPath, ".assetversion");

    /// <summary>把全部音频(或哨兵版本不一致时)复制到本地；之后播放可走本地 file://。</summary>
    public static async Task EnsureExtractedAsync()
    {
        await Gate.WaitAsync();
        try
        {
            var root = RootPath;
            Directory.CreateDirectory(root);
            // Returns inside the try, so finally still releases the gate.
            if (IsUpToDate()) return;

            foreach (var rel in KidsAudioData.ResourceFiles)
            {
                var dest = Path.Combine(root, rel);
                try
                {
                    using var src = await FileSystem.OpenAppPackageFileAsync(AssetPrefix + rel);
                    using var dst = File.Create(dest);
                    await src.CopyToAsync(dst);
                }
                catch { /* 单个文件失败不阻断其它文件释放 */ }
            }
            // Written even after single-file failures; the per-file existence check still catches
            // missing ones.
            try { await File.WriteAllTextAsync(VersionFilePath, Version); } catch { }
        }
        finally { Gate.Release(); }
    }

    /// <summary>指定音频文件对应的本地绝对路径（供播放拼 file:// URL）。</summary>
    public static string LocalPath(string fileName) => Path.Combine(RootPath, fileName);

    private static bool IsUpToDate()
    {
        try
        {
            // Beyond the sentinel, every listed file must exist, so a deleted file triggers
            // re-extraction.
            if (!File.Exists(VersionFilePath)) return false;
            if (File.ReadAllText(VersionFilePath).Trim() != Version) return false;
            foreach (var rel in KidsAudioData.ResourceFiles)
                if (!File.Exists(Path.Combine(RootPath, rel))) return false;
            return true;
        }
        catch { return false; }
    }
}
