// Stand-in for the dialogs MAUI's Windows build shows for DisplayAlert, DisplayActionSheet and
// DisplayPromptAsync (WinUI ContentDialogs). A dialog here is text plus its buttons; it stays open
// until the person (or a test) answers it in the same words the host reads for everything else.
using System.Globalization;
using System.Text;

namespace KidsSafeDesktop.Stubs;

public enum HostDialogKind
{
    Alert,
    ActionSheet,
    Prompt,
}

public sealed class HostDialog
{
    private readonly TaskCompletionSource<string?> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public HostDialog(HostDialogKind kind, string? title, string? message, string? accept, string? cancel,
        string? destruction = null, IReadOnlyList<string>? buttons = null, string? placeholder = null,
        string? initialValue = null, int maxLength = -1)
    {
        Kind = kind;
        Title = title;
        Message = message;
        Accept = accept;
        Cancel = cancel;
        Destruction = destruction;
        Buttons = buttons ?? [];
        Placeholder = placeholder;
        InitialValue = initialValue;
        MaxLength = maxLength;
    }

    public HostDialogKind Kind { get; }
    public string? Title { get; }
    public string? Message { get; }
    public string? Accept { get; }
    public string? Cancel { get; }
    public string? Destruction { get; }
    public IReadOnlyList<string> Buttons { get; }
    public string? Placeholder { get; }
    public string? InitialValue { get; }
    public int MaxLength { get; }

    /// <summary>The answer: the chosen button's text (for an alert, Accept or Cancel), or the typed text.</summary>
    public Task<string?> Result => _result.Task;

    public bool IsAnswered => _result.Task.IsCompleted;

    /// <summary>The choices of an alert or action sheet, in the order they are numbered.</summary>
    public IReadOnlyList<string> Choices
    {
        get
        {
            var list = new List<string>();
            if (Kind == HostDialogKind.Alert)
            {
                if (!string.IsNullOrEmpty(Accept)) list.Add(Accept);
                if (!string.IsNullOrEmpty(Cancel)) list.Add(Cancel);
            }
            else if (Kind == HostDialogKind.ActionSheet)
            {
                if (!string.IsNullOrEmpty(Destruction)) list.Add(Destruction);
                list.AddRange(Buttons.Where(b => !string.IsNullOrEmpty(b)));
                if (!string.IsNullOrEmpty(Cancel)) list.Add(Cancel);
            }
            return list;
        }
    }

    public string Describe()
    {
        var sb = new StringBuilder();
        var kind = Kind switch
        {
            HostDialogKind.Alert => "alert",
            HostDialogKind.ActionSheet => "choose",
            _ => "prompt",
        };
        sb.Append("!! ").Append(kind);
        if (!string.IsNullOrEmpty(Title)) sb.Append(" «").Append(Title).Append('»');
        if (!string.IsNullOrEmpty(Message)) sb.Append(": ").Append(Message.Replace("\n", "\n   "));
        sb.AppendLine();
        if (Kind == HostDialogKind.Prompt)
        {
            sb.Append("   type the answer");
            if (!string.IsNullOrEmpty(Placeholder)) sb.Append(" ‹").Append(Placeholder).Append('›');
            if (!string.IsNullOrEmpty(InitialValue)) sb.Append(" (now: ").Append(InitialValue).Append(')');
            sb.Append(", or «/cancel»");
            if (!string.IsNullOrEmpty(Cancel)) sb.Append(" / «").Append(Cancel).Append('»');
            sb.Append(" to cancel");
        }
        else
        {
            var choices = Choices;
            for (var i = 0; i < choices.Count; i++)
            {
                sb.Append("   ").Append(i + 1).Append(") ").Append(choices[i]);
            }
        }
        return sb.ToString();
    }

    /// <summary>Answers with a number, a button's text or (prompt) the text; false if it fits no choice.</summary>
    public bool TryAnswer(string input, out string? error)
    {
        error = null;
        var text = input.Trim();
        if (Kind == HostDialogKind.Prompt)
        {
            if (text == "/cancel" || (!string.IsNullOrEmpty(Cancel) && text == Cancel))
            {
                return _result.TrySetResult(null);
            }
            if (MaxLength >= 0 && input.Length > MaxLength)
            {
                input = input[..MaxLength];
            }
            return _result.TrySetResult(input);
        }

        var choices = Choices;
        if (Kind == HostDialogKind.Alert && string.IsNullOrEmpty(Accept))
        {
            // A one-button alert closes on any answer.
            return _result.TrySetResult(Cancel);
        }
        string? chosen = null;
        if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) && n >= 1 && n <= choices.Count)
        {
            chosen = choices[n - 1];
        }
        else
        {
            chosen = choices.FirstOrDefault(c => string.Equals(c, text, StringComparison.OrdinalIgnoreCase));
        }
        if (chosen == null && Kind == HostDialogKind.Alert)
        {
            var lower = text.ToLowerInvariant();
            if (lower is "y" or "yes" or "ok") chosen = Accept;
            else if (lower is "n" or "no") chosen = Cancel;
        }
        if (chosen == null)
        {
            error = $"«{text}» is none of: {string.Join(" | ", choices)}";
            return false;
        }
        return _result.TrySetResult(chosen);
    }

    /// <summary>Closes the dialog as its cancel button would (used when the window closes).</summary>
    internal void Dismiss() => _result.TrySetResult(Kind == HostDialogKind.Prompt ? null : Cancel);
}
