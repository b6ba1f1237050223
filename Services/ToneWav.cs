/*
 * Builds an in-memory WAV file from a sequence of sine notes, each shaped by a short linear fade
 * at both ends. Samples go into a byte list as 16-bit PCM, then a 44-byte RIFF header sized from
 * that list and the channel count is placed before them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace KidsSafeDesktop.Services;

/// <summary>极简 WAV 合成:纯正弦音(带首尾淡入淡出)。</summary>
public static class ToneWav
{
    /// <summary>Without a pan the tone is mono; a pan from -1 (left only) to 1 (right only) writes two channels.</summary>
    public static byte[] Generate(IEnumerable<(double hz, int ms)> notes, int sampleRate = 22050, double? pan = null)
    {
        // Each entry is one channel's gain; pan 0.5 gives left 0.5 and right 1, and pan -1 gives
        // left 1 and right 0.
        double[] gains = pan is double p ? new[] { Math.Min(1, 1 - p), Math.Min(1, 1 + p) } : new[] { 1.0 };
        var data = new List<byte>(8192);
        foreach (var (hz, ms) in notes)
        {
            // Integer division truncates, so 100 ms at 22050 Hz gives 2205 samples.
            int n = sampleRate * ms / 1000;
            int fade = Math.Max(1, sampleRate / 100); // 淡入/淡出各 10ms
            for (int i = 0; i < n; i++)
            {
                double t = (double)i / sampleRate;
                // Both ramps span fade samples (220 at 22050 Hz), so each note starts and ends at
                // zero amplitude.
                double env = Math.Min(1, (double)i / fade) * Math.Min(1, (double)(n - i) / fade);
                // The 0.32 factor caps the peak near 10485, well below the 16-bit limit.
                var s = (short)(Math.Sin(2 * Math.PI * hz * t) * 0.32 * env * 32767);
                // Little-endian 16-bit samples, low byte first; a stereo frame is left, then right.
                foreach (var g in gains)
                {
                    var c = (short)(s * g);
                    data.Add((byte)(c & 0xFF)); data.Add((byte)(c >> 8));
                }
            }
        }
        var wav = new byte[44 + data.Count];
        Encoding.ASCII.GetBytes("RIFF").CopyTo(wav, 0);
        // The RIFF size excludes its own 8-byte tag and size field, leaving 36 header bytes plus
        // the data.
        BitConverter.GetBytes(36 + data.Count).CopyTo(wav, 4);
        Encoding.ASCII.GetBytes("WAVE").CopyTo(wav, 8);
        Encoding.ASCII.GetBytes("fmt ").CopyTo(wav, 12);
        BitConverter.GetBytes(16).CopyTo(wav, 16);
        BitConverter.GetBytes((short)1).CopyTo(wav, 20);                 // PCM
        BitConverter.GetBytes((short)gains.Length).CopyTo(wav, 22);      // 声道数
        BitConverter.GetBytes(sampleRate).CopyTo(wav, 24);
        // Byte rate is rate × 2 bytes × channels, e.g. 88200 for stereo at 22050 Hz.
        BitConverter.GetBytes(sampleRate * 2 * gains.Length).CopyTo(wav, 28); // 字节率
        BitConverter.GetBytes((short)(2 * gains.Length)).CopyTo(wav, 32);     // 块对齐
        BitConverter.GetBytes((short)16).CopyTo(wav, 34);                // 位深
        Encoding.ASCII.GetBytes("data").CopyTo(wav, 36);
        BitConverter.GetBytes(data.Count).CopyTo(wav, 40);
        data.CopyTo(wav, 44);
        return wav;
    }
}
