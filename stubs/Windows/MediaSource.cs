// Stand-in for WinRT's Windows.Media.Core.MediaSource: remembers the file or address, and on
// opening reads the WAV header (local file, file: or http(s) address) for the media's length.
// Anything that is not a readable WAV fails to open, as an unsupported format would.
using System.Buffers.Binary;
using System.Text;
using Windows.Storage;

namespace Windows.Media.Core;

public sealed class MediaSource
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    private readonly string? _path;
    private readonly Uri? _uri;

    private MediaSource(string? path, Uri? uri)
    {
        _path = path;
        _uri = uri;
    }

    public static MediaSource CreateFromUri(Uri uri)
    {
        ArgumentNullException.ThrowIfNull(uri);
        return uri.IsFile ? new MediaSource(uri.LocalPath, null) : new MediaSource(null, uri);
    }

    public static MediaSource CreateFromStorageFile(StorageFile file)
    {
        ArgumentNullException.ThrowIfNull(file);
        return new MediaSource(file.Path, null);
    }

    /// <summary>The length given by the WAV header; null when the media cannot be read.</summary>
    internal async Task<TimeSpan?> ReadDurationAsync()
    {
        if (_path != null)
        {
            await using var fs = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            return ReadWavDuration(await ReadHeadAsync(fs).ConfigureAwait(false), fs.Length);
        }

        using var response = await Http.GetAsync(_uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        await using var body = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        return ReadWavDuration(await ReadHeadAsync(body).ConfigureAwait(false), response.Content.Headers.ContentLength);
    }

    private static async Task<byte[]> ReadHeadAsync(Stream s)
    {
        var buf = new byte[64 * 1024];
        int n = 0, read;
        while (n < buf.Length && (read = await s.ReadAsync(buf.AsMemory(n)).ConfigureAwait(false)) > 0)
            n += read;
        return buf[..n];
    }

    /// <summary>
    /// Walks the RIFF chunks: "fmt " gives the byte rate, "data" the byte count. A data size that
    /// runs past the end (streamed files write 0xFFFFFFFF) is cut to what the file holds.
    /// </summary>
    internal static TimeSpan? ReadWavDuration(ReadOnlySpan<byte> head, long? totalLength)
    {
        if (head.Length < 12 || Encoding.ASCII.GetString(head[..4]) != "RIFF" || Encoding.ASCII.GetString(head[8..12]) != "WAVE")
            return null;

        long byteRate = 0;
        var pos = 12;
        while (pos + 8 <= head.Length)
        {
            var id = Encoding.ASCII.GetString(head.Slice(pos, 4));
            long size = BinaryPrimitives.ReadUInt32LittleEndian(head.Slice(pos + 4, 4));
            if (id == "fmt " && pos + 20 <= head.Length)
            {
                byteRate = BinaryPrimitives.ReadUInt32LittleEndian(head.Slice(pos + 16, 4));
            }
            else if (id == "data")
            {
                if (byteRate <= 0)
                    return null;
                if (totalLength is long total && pos + 8 + size > total)
                    size = Math.Max(0, total - (pos + 8));
                return TimeSpan.FromSeconds(size / (double)byteRate);
            }
            var next = pos + 8 + size + (size & 1);
            if (next > head.Length)
                break;
            pos = (int)next;
        }
        return null;
    }
}
