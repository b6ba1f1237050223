// Stand-in for MAUI Essentials' Screenshot on Windows. The headless screen has no pixels, so a
// capture is the main display's size (DeviceDisplay) in plain white, encoded as a real PNG; it
// prints that it was taken.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;

namespace KidsSafeDesktop.Stubs;

internal sealed class ScreenshotStandIn : IScreenshot
{
    public bool IsCaptureSupported => true;

    public Task<IScreenshotResult> CaptureAsync()
    {
        var info = DeviceDisplay.Current.MainDisplayInfo;
        var result = new BlankScreen((int)info.Width, (int)info.Height);
        Console.WriteLine($"[Screenshot] captured {result.Width}x{result.Height}");
        return Task.FromResult<IScreenshotResult>(result);
    }

    private sealed class BlankScreen(int width, int height) : IScreenshotResult
    {
        public int Width => width;
        public int Height => height;

        public Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100)
        {
            var ms = new MemoryStream();
            WritePng(ms, format);
            ms.Position = 0;
            return Task.FromResult<Stream>(ms);
        }

        public Task CopyToAsync(Stream destination, ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100)
        {
            WritePng(destination, format);
            return Task.CompletedTask;
        }

        private void WritePng(Stream output, ScreenshotFormat format)
        {
            if (format != ScreenshotFormat.Png)
                throw new NotSupportedException("The screenshot stand-in encodes PNG only.");

            var ihdr = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(ihdr, width);
            BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), height);
            ihdr[8] = 8; // bits per sample
            ihdr[9] = 2; // RGB

            // Each row: filter type 0, then white RGB samples.
            var row = new byte[1 + width * 3];
            row.AsSpan(1).Fill(0xFF);
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Fastest, leaveOpen: true))
                for (var y = 0; y < height; y++)
                    z.Write(row);

            output.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]);
            WriteChunk(output, "IHDR", ihdr);
            WriteChunk(output, "IDAT", pixels.ToArray());
            WriteChunk(output, "IEND", []);
        }

        private static void WriteChunk(Stream output, string type, byte[] data)
        {
            var head = new byte[8];
            BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
            Encoding.ASCII.GetBytes(type, head.AsSpan(4));
            var crc = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(crc, Crc32(head.AsSpan(4), data));
            output.Write(head);
            output.Write(data);
            output.Write(crc);
        }

        private static uint Crc32(ReadOnlySpan<byte> type, ReadOnlySpan<byte> data) =>
            ~CrcUpdate(CrcUpdate(0xFFFFFFFFu, type), data);

        private static uint CrcUpdate(uint c, ReadOnlySpan<byte> bytes)
        {
            foreach (var b in bytes)
            {
                c ^= b;
                for (var k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            }
            return c;
        }
    }
}
