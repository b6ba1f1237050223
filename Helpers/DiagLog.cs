using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Helpers;

/// <summary>通知诊断日志。写到应用私有目录。</summary>
public static class DiagLog
{
    // 单文件超过这个大小就砍掉重开，避免日志把存储撑爆。
    private const long MaxBytes = 256 * 1024;

    /// <summary>
    /// Resolved lazily on first use of Dir and cached for the process lifetime.
    /// </summary>
    private static string? _dir;

    /// <summary>
    /// 日志目录。
    ///
    /// 用应用私有内部目录：始终可建、可写、可读，无需任何权限。
    /// 应用私有空间卸载即清，符合诊断日志的预期（不长期留存）。
    /// </summary>
    public static string Dir => _dir ??= ResolveDir();

    /// <summary>日志实际落点是否为外部存储。</summary>
    public static bool IsExternal { get; private set; }

    private static string ResolveDir()
    {
        // AppDataDirectory：应用私有内部存储。
        string dir = FileSystem.AppDataDirectory;
        // A creation failure is ignored; later writes fail inside Append's own catch.
        try { Directory.CreateDirectory(dir); } catch { }
        IsExternal = false;
        return dir;
    }

    public static string PathOf(string fileName) => Path.Combine(Dir, fileName);

    public static void Append(string fileName, string content)
    {
        try
        {
            string p = PathOf(fileName);
            var fi = new FileInfo(p);
            // The file is deleted once it exceeds the cap rather than trimmed, so older entries
            // are lost at once; the file can exceed 256 KB by one entry.
            if (fi.Exists && fi.Length > MaxBytes) fi.Delete();
            File.AppendAllText(p, $"==== {DateTime.Now:yyyy-MM-dd HH:mm:ss} ====\n{content}\n\n");
        }
        catch
        {
            // 日志失败绝不能影响业务。
        }
    }

    public static string ReadTail(string fileName, int maxBytes = 64 * 1024)
    {
        try
        {
            string p = PathOf(fileName);
            if (!File.Exists(p)) return "";
            // FileShare.ReadWrite lets the log be read while Append may be writing to it.
            using var fs = new FileStream(p, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            if (fs.Length <= maxBytes)
            {
                using var sr0 = new StreamReader(fs);
                return sr0.ReadToEnd();
            }
            // Seeking by bytes may land mid-character in UTF-8, so the first characters of the
            // tail can be garbled.
            fs.Seek(-maxBytes, SeekOrigin.End);
            using var sr = new StreamReader(fs);
            string tail = sr.ReadToEnd();
            // A marker is prefixed so readers know earlier content was cut off.
            return "…（前文已省略）…\n" + tail;
        }
        catch (Exception ex) { return "(读取日志失败: " + ex.Message + ")"; }
    }

    public static long SizeOf(string fileName)
    {
        // A missing file or any error reports size 0.
        try { var fi = new FileInfo(PathOf(fileName)); return fi.Exists ? fi.Length : 0; }
        catch { return 0; }
    }
}
