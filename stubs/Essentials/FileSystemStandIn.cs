// Stand-in for MAUI Essentials' FileSystem on Windows: AppDataDirectory is the data folder
// (EssentialsStandIns.ResolveDataDirectory), CacheDirectory its "cache" subfolder, and package
// files are read from Resources/Raw beside the running program (AppContext.BaseDirectory).
namespace KidsSafeDesktop.Stubs;

internal sealed class FileSystemStandIn(string dataDirectory) : IFileSystem
{
    public string AppDataDirectory => Directory.CreateDirectory(dataDirectory).FullName;

    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(dataDirectory, "cache")).FullName;

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(PackagePath(filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(PackagePath(filename)));

    /// <summary>Either slash separates folders, as in MAUI's own normalisation.</summary>
    private static string PackagePath(string filename)
    {
        ArgumentNullException.ThrowIfNull(filename);
        var relative = filename.Replace('\\', '/').TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
        return Path.Combine(AppContext.BaseDirectory, "Resources", "Raw", relative);
    }
}
