using System.IO.Compression;
using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Helpers;

public static class ScienceLabAssets
{
    private const string AssetName = "ScienceLab.zip";
    private const string Folder = "sciencelab";

    /// <summary>bump this whenever index.html changes, so the app re-extracts on update</summary>
    private const string Version = "2";
    private const string ZipTop = "ScienceLab/";

    public static string RootPath => Path.Combine(FileSystem.AppDataDirectory, Folder);
    public static string IndexPath => Path.Combine(RootPath, "index.html");

    private static string VersionFilePath => Path.Combine(RootPath, ".assetversion");

    /// <summary>Ensures the lab is extracted, returns file://…/index.html for the WebView.</summary>
    public static async Task<string> EnsureExtractedAsync()
    {
        var root = RootPath;
        Directory.CreateDirectory(root);

        // Re-extract when index.html or the marker file is missing, or when the marker text
        // differs from Version.
        if (!IsUpToDate())
        {
            try
            {
                // Wipe old files so entries dropped from the archive don't linger. If the delete
                // fails, extraction still overwrites files with the same name.
                if (Directory.Exists(root)) Directory.Delete(root, recursive: true);
            }
            catch
            {
                // Ignore — best effort; stale files get overwritten below.
            }

            Directory.CreateDirectory(root);

            await using var stream = await FileSystem.OpenAppPackageFileAsync(AssetName);
            using var archive = new ZipArchive(stream, ZipArchiveMode.Read);
            foreach (var entry in archive.Entries)
            {
                // Directory entries have an empty Name and a trailing slash. Folders are created
                // from the file paths instead.
                if (string.IsNullOrEmpty(entry.Name) && entry.FullName.EndsWith("/")) continue;
                var rel = entry.FullName;
                // Strip the archive's top folder, so "ScienceLab/index.html" lands at
                // root/index.html.
                if (rel.StartsWith(ZipTop, StringComparison.OrdinalIgnoreCase))
                    rel = rel.Substring(ZipTop.Length);
                if (string.IsNullOrEmpty(rel) || rel.EndsWith("/")) continue;

                var outPath = Path.Combine(root, rel.Replace('/', Path.DirectorySeparatorChar));
                var outDir = Path.GetDirectoryName(outPath)!;
                if (!string.IsNullOrEmpty(outDir)) Directory.CreateDirectory(outDir);
                try
                {
                    entry.ExtractToFile(outPath, overwrite: true);
                }
                catch
                {
                    // One bad file shouldn't take the whole lab down.
                }
            }

            try
            {
                // The marker is written only after every entry, so an interrupted extraction is
                // retried on the next launch.
                await File.WriteAllTextAsync(VersionFilePath, Version);
            }
            catch
            {
                // Marker just enables fast skipping next launch; losing it only means a re-extract.
            }
        }

        return new Uri(IndexPath).AbsoluteUri;
    }

    private static bool IsUpToDate()
    {
        try
        {
            // Any read error counts as out of date.
            return File.Exists(IndexPath) &&
                   File.Exists(VersionFilePath) &&
                   File.ReadAllText(VersionFilePath).Trim() == Version;
        }
        catch
        {
            return false;
        }
    }
}
