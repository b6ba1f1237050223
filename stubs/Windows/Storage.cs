// Stand-in for WinRT's Windows.Storage (StorageFile, StorageFolder, ApplicationData, FileIO,
// CreationCollisionOption) and Windows.Storage.FileProperties.BasicProperties. The file work is
// real: LocalFolder is the data folder and TemporaryFolder the cache folder of the Essentials
// FileSystem (stubs/Essentials), read at each access.
using Windows.Foundation;
using Windows.Storage.FileProperties;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName = 0,
        ReplaceExisting = 1,
        FailIfExists = 2,
        OpenIfExists = 3,
    }

    public sealed class StorageFile
    {
        private StorageFile(string path) => Path = path;

        public string Path { get; }

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path) => AsyncInfo.Run(() =>
        {
            // This stub resolves a relative path against the current directory. The real
            // GetFileFromPathAsync accepts only absolute paths and rejects others with
            // ArgumentException.
            var full = global::System.IO.Path.GetFullPath(path);
            if (!File.Exists(full))
                throw new FileNotFoundException("The system cannot find the file specified.", full);
            return Task.FromResult(new StorageFile(full));
        });

        public IAsyncOperation<BasicProperties> GetBasicPropertiesAsync() => AsyncInfo.Run(() =>
        {
            var info = new FileInfo(Path);
            return Task.FromResult(new BasicProperties((ulong)info.Length));
        });

        internal static StorageFile At(string path) => new(path);
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path) => Path = path;

        public string Path { get; }

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options) => AsyncInfo.Run(() =>
        {
            Directory.CreateDirectory(Path);
            var path = global::System.IO.Path.Combine(Path, desiredName);
            if (File.Exists(path))
            {
                switch (options)
                {
                    case CreationCollisionOption.FailIfExists:
                        throw new IOException($"Cannot create a file when that file already exists: {path}");
                    case CreationCollisionOption.OpenIfExists:
                        return Task.FromResult(StorageFile.At(path));
                    case CreationCollisionOption.GenerateUniqueName:
                        var stem = global::System.IO.Path.GetFileNameWithoutExtension(desiredName);
                        var ext = global::System.IO.Path.GetExtension(desiredName);
                        for (var n = 2; File.Exists(path); n++)
                            path = global::System.IO.Path.Combine(Path, $"{stem} ({n}){ext}");
                        break;
                }
            }
            // ReplaceExisting (and a fresh name) leaves an empty file, as WinRT does.
            using (new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) { }
            return Task.FromResult(StorageFile.At(path));
        });
    }

    public sealed class ApplicationData
    {
        private ApplicationData() { }

        public static ApplicationData Current { get; } = new();

        public StorageFolder LocalFolder => new(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory);
        public StorageFolder TemporaryFolder => new(Microsoft.Maui.Storage.FileSystem.Current.CacheDirectory);
    }

    public static class FileIO
    {
        public static IAsyncAction WriteBytesAsync(StorageFile file, byte[] buffer) => AsyncInfo.Run(async () =>
        {
            ArgumentNullException.ThrowIfNull(file);
            await File.WriteAllBytesAsync(file.Path, buffer).ConfigureAwait(false);
        });
    }
}

namespace Windows.Storage.FileProperties
{
    public sealed class BasicProperties
    {
        /// <summary>
        /// In this stub BasicProperties carries only Size, while the real class also reports
        /// DateModified and ItemDate.
        /// </summary>
        internal BasicProperties(ulong size) => Size = size;

        public ulong Size { get; }
    }
}
