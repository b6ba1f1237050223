/*
 * Plays short tones on Windows without blocking the caller. Each public method hands frequency and
 * millisecond pairs to ToneWav.Generate at 22050 and passes the resulting bytes to Play. Play runs
 * on a background task, writes the bytes to a temp file named from their hash and starts a
 * MediaPlayer. Started players stay in a shared locked list until playback ends.
 */
using KidsSafeDesktop.Services;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;

namespace KidsSafeDesktop.Platforms.Windows;

public class WindowsSoundService : ISoundService
{
    public void PlayClick() => Play(ToneWav.Generate(new[] { (880.0, 50) }, 22050));
    public void PlayCorrect() => Play(ToneWav.Generate(new[] { (523.25, 120), (659.25, 120), (783.99, 180) }, 22050));
    public void PlayWrong() => Play(ToneWav.Generate(new[] { (196.00, 320) }, 22050));
    public void PlayWin() => Play(ToneWav.Generate(new[] { (523.25, 140), (659.25, 140), (783.99, 140), (1046.50, 280) }, 22050));

    public void PlayNotes(IReadOnlyList<(double Freq, int Ms)> notes)
    {
        // Null or empty lists return without starting any background work.
        if (notes == null || notes.Count == 0) return;
        var arr = new (double Freq, int Ms)[notes.Count];
        for (int i = 0; i < notes.Count; i++) arr[i] = (notes[i].Freq, notes[i].Ms);
        Play(ToneWav.Generate(arr, 22050));
    }

    public void PlayNotesAt(double pan, IReadOnlyList<(double Freq, int Ms)> notes)
    {
        if (notes == null || notes.Count == 0) return;
        Play(ToneWav.Generate(notes, 22050, pan));
    }

    private static void Play(byte[] wav)
    {
        Task.Run(async () =>
        {
            try
            {
                var file = await ApplicationData.Current.TemporaryFolder
                    .CreateFileAsync(FileNameFor(wav), CreationCollisionOption.ReplaceExisting);

                // Bytes are written only when the file is empty, and any failure in this task is
                // swallowed by the catch.
                if ((await file.GetBasicPropertiesAsync()).Size == 0)
                    await FileIO.WriteBytesAsync(file, wav);

                var player = new MediaPlayer();
                player.Source = MediaSource.CreateFromStorageFile(file);
                // Alive keeps each started player referenced until its MediaEnded handler removes
                // and disposes it, and the lock guards it because tasks and event handlers can run
                // on different threads.
                lock (Alive) Alive.Add(player);
                player.MediaEnded += (s, e) =>
                {
                    lock (Alive) Alive.Remove(player);
                    try { player.Dispose(); } catch { }
                };
                player.Play();
            }
            catch
            {
                // Silent failure: sound is cosmetic.
            }
        });
    }

    private static readonly List<MediaPlayer> Alive = new();

    /// <summary>
    /// Mixes every 13th byte, so a 30-byte array uses indices 0, 13 and 26, and equal byte arrays
    /// always give the same file name.
    /// </summary>
    private static string FileNameFor(byte[] wav)
    {
        int h = 17;
        for (int i = 0; i < wav.Length; i += 13)
            h = unchecked(h * 31 + wav[i]);
        return $"kidsfx_{Math.Abs(h)}.wav";
    }
}
