// Stand-in for MAUI Essentials' Clipboard on Windows: keeps the text in memory for this run,
// returns it, and prints what was copied.
namespace KidsSafeDesktop.Stubs;

internal sealed class ClipboardStandIn : IClipboard
{
    private volatile string? _text;

    public bool HasText => !string.IsNullOrEmpty(_text);

    public event EventHandler<EventArgs>? ClipboardContentChanged;

    public Task SetTextAsync(string? text)
    {
        _text = text;
        var shown = text is { Length: > 60 } ? text[..60].ReplaceLineEndings(" ") + "…" : text?.ReplaceLineEndings(" ");
        Console.WriteLine($"[Clipboard] copied {text?.Length ?? 0} chars: {shown}");
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public Task<string?> GetTextAsync() => Task.FromResult(_text);
}
