using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 任务编辑面板（家长模式自定义家务任务）。
/// </summary>
internal sealed class ChoreEditPage : ContentPage
{
    /// <summary>
    /// Null means the page was opened to add a new chore; when set, its Id and Custom flag carry
    /// over into the saved result.
    /// </summary>
    private readonly ChoreTask? _existing;
    /// <summary>
    /// Owned by the caller, who awaits it; it is completed exactly once, with the chore on save or
    /// null on cancel or back.
    /// </summary>
    private readonly TaskCompletionSource<ChoreTask?> _tcs;
    /// <summary>
    /// Guards CloseAsync so a double tap or a back press during the pop cannot complete the task
    /// twice or pop a second modal.
    /// </summary>
    private bool _done;

    private readonly Entry _emoji;
    private readonly Entry _name;
    private readonly Entry _points;
    /// <summary>
    /// A new chore starts with the enum's default value, and that value is highlighted until a
    /// difficulty button is tapped.
    /// </summary>
    private ChoreDifficulty _difficulty;
    private readonly Button _easy;
    private readonly Button _medium;
    private readonly Button _hard;

    public ChoreEditPage(ChoreTask? existing, TaskCompletionSource<ChoreTask?> tcs)
    {
        _existing = existing;
        _tcs = tcs;

        _emoji = new Entry { Placeholder = "图标，如 🧹", MaxLength = 4, FontSize = 17 };
        _name = new Entry { Placeholder = "任务名称，如 扫地", MaxLength = 12, FontSize = 17 };
        _points = new Entry { Placeholder = "积分，如 5", Keyboard = Keyboard.Numeric, FontSize = 17 };

        _easy = new Button();
        _medium = new Button();
        _hard = new Button();

        NavigationPage.SetHasNavigationBar(this, false);
        BackgroundColor = Color.FromArgb("#FFF9E0");

        if (existing is not null)
        {
            _emoji.Text = existing.Emoji;
            _name.Text = existing.Name;
            _points.Text = existing.Points.ToString();
            _difficulty = existing.Difficulty;
        }

        Content = Build();
        // Called after Build so the three buttons already carry their text and handlers when the
        // initial highlight is applied.
        RefreshDifficulty();
    }

    private View Build()
    {
        var card = new VerticalStackLayout { Spacing = 10, Padding = new Thickness(20, 24) };

        card.Add(new Label
        {
            Text = _existing is null ? "➕ 添加家务任务" : "✏️ 编辑任务",
            FontSize = 20,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#5B4500"),
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 0, 0, 6),
        });

        card.Add(Field("图标", _emoji));
        card.Add(Field("名称", _name));
        card.Add(Field("积分", _points));

        card.Add(new Label { Text = "难度", FontSize = 13, TextColor = Color.FromArgb("#9C8A5A") });
        var row = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 8,
        };
        SetupDiffButton(_easy, "🟢 简单", ChoreDifficulty.Easy);
        SetupDiffButton(_medium, "🟡 中等", ChoreDifficulty.Medium);
        SetupDiffButton(_hard, "🔴 困难", ChoreDifficulty.Hard);
        row.Add(_easy, 0, 0);
        row.Add(_medium, 1, 0);
        row.Add(_hard, 2, 0);
        card.Add(row);

        var buttons = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 10,
            Margin = new Thickness(0, 14, 0, 0),
        };

        var cancel = new Button
        {
            Text = "取消",
            FontSize = 16,
            HeightRequest = 48,
            CornerRadius = 16,
            BackgroundColor = Color.FromArgb("#E0E4E8"),
            TextColor = Color.FromArgb("#5B4500"),
        };
        cancel.Clicked += async (_, _) => await CloseAsync(null);

        var save = new Button
        {
            Text = "保存",
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            HeightRequest = 48,
            CornerRadius = 16,
            BackgroundColor = Color.FromArgb("#6EC1E4"),
            TextColor = Colors.White,
        };
        save.Clicked += async (_, _) => await SaveAsync();

        buttons.Add(cancel, 0, 0);
        buttons.Add(save, 1, 0);
        card.Add(buttons);

        return new ScrollView { Content = card };
    }

    private static View Field(string title, Entry entry)
    {
        var col = new VerticalStackLayout { Spacing = 4 };
        col.Children.Add(new Label { Text = title, FontSize = 13, TextColor = Color.FromArgb("#9C8A5A") });
        col.Children.Add(new Frame
        {
            Padding = new Thickness(12, 4),
            CornerRadius = 12,
            HasShadow = false,
            BackgroundColor = Colors.White,
            Content = entry,
        });
        return col;
    }

    private void SetupDiffButton(Button btn, string text, ChoreDifficulty diff)
    {
        btn.Text = text;
        btn.FontSize = 13;
        btn.HeightRequest = 42;
        btn.CornerRadius = 12;
        // Each button captures its own difficulty, so a tap only needs to store it and repaint the
        // whole row.
        btn.Clicked += (_, _) => { _difficulty = diff; RefreshDifficulty(); };
    }

    /// <summary>
    /// Exactly one of the three buttons is shown as selected, the one matching _difficulty; the
    /// others fall back to white.
    /// </summary>
    private void RefreshDifficulty()
    {
        var pairs = new[]
        {
            (_easy, ChoreDifficulty.Easy),
            (_medium, ChoreDifficulty.Medium),
            (_hard, ChoreDifficulty.Hard),
        };
        foreach (var (btn, diff) in pairs)
        {
            var sel = _difficulty == diff;
            btn.BackgroundColor = sel ? Color.FromArgb("#FFD54F") : Colors.White;
            btn.TextColor = sel ? Color.FromArgb("#5B4500") : Color.FromArgb("#9C8A5A");
        }
    }

    private async Task SaveAsync()
    {
        var name = _name.Text?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(name))
        {
            await DisplayAlert("还差一点", "给任务起个名字吧。", "好");
            return;
        }

        // Any difficulty other than Easy or Medium is treated as Hard, including values outside
        // the enum.
        var defaultPoints = _difficulty switch
        {
            ChoreDifficulty.Easy => 5,
            ChoreDifficulty.Medium => 10,
            _ => 15,
        };
        // Empty, non-numeric, zero or negative input silently falls back to the default for the
        // difficulty, so an Easy chore with blank points gets 5.
        var points = int.TryParse(_points.Text, out var p) && p > 0 ? p : defaultPoints;

        var task = new ChoreTask
        {
            Id = _existing?.Id ?? string.Empty,
            Emoji = string.IsNullOrWhiteSpace(_emoji.Text) ? "🧹" : _emoji.Text.Trim(),
            Name = name,
            Points = Math.Clamp(points, 1, 100),
            Difficulty = _difficulty,
            Custom = _existing?.Custom ?? true,
        };

        await CloseAsync(task);
    }

    private async Task CloseAsync(ChoreTask? result)
    {
        // Later calls do nothing, so only the first close decides the result.
        if (_done)
        {
            return;
        }

        _done = true;
        // The result is set before the pop, so the awaiting caller sees it even if the pop fails.
        _tcs.TrySetResult(result);
        await Navigation.PopModalAsync();
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true stops the platform's own back navigation; the page closes itself as a
        // cancel instead.
        _ = CloseAsync(null);
        return true;
    }
}
