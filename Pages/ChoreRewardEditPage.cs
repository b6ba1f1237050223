using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 奖励编辑面板（家长模式自定义可兑换奖励）。
/// </summary>
internal sealed class ChoreRewardEditPage : ContentPage
{
    /// <summary>
    /// Null means the page was opened to add a new reward; when set, its Id and Custom flag carry
    /// over into the saved result.
    /// </summary>
    private readonly ChoreReward? _existing;
    /// <summary>
    /// Owned by the caller, who awaits it; it is completed exactly once, with the reward on save or
    /// null on cancel or back.
    /// </summary>
    private readonly TaskCompletionSource<ChoreReward?> _tcs;
    /// <summary>
    /// Guards CloseAsync so repeated save, cancel or back presses complete the task and pop the
    /// modal only once.
    /// </summary>
    private bool _done;

    private readonly Entry _emoji;
    private readonly Entry _name;
    private readonly Entry _points;
    private readonly Entry _desc;

    public ChoreRewardEditPage(ChoreReward? existing, TaskCompletionSource<ChoreReward?> tcs)
    {
        _existing = existing;
        _tcs = tcs;

        _emoji = new Entry { Placeholder = "图标，如 🍦", MaxLength = 4, FontSize = 17 };
        _name = new Entry { Placeholder = "奖励名称，如 吃冰淇淋", MaxLength = 16, FontSize = 17 };
        _points = new Entry { Placeholder = "所需积分，如 30", Keyboard = Keyboard.Numeric, FontSize = 17 };
        _desc = new Entry { Placeholder = "描述（可不填）", MaxLength = 24, FontSize = 15 };

        NavigationPage.SetHasNavigationBar(this, false);
        BackgroundColor = Color.FromArgb("#FFF9E0");

        if (existing is not null)
        {
            _emoji.Text = existing.Emoji;
            _name.Text = existing.Name;
            _points.Text = existing.Points.ToString();
            _desc.Text = existing.Description;
        }

        Content = Build();
    }

    private View Build()
    {
        var card = new VerticalStackLayout { Spacing = 10, Padding = new Thickness(20, 24) };

        card.Add(new Label
        {
            Text = _existing is null ? "➕ 添加奖励" : "✏️ 编辑奖励",
            FontSize = 20,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#5B4500"),
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 0, 0, 6),
        });

        card.Add(Field("图标", _emoji));
        card.Add(Field("名称", _name));
        card.Add(Field("所需积分", _points));
        card.Add(Field("描述", _desc));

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

    private async Task SaveAsync()
    {
        var name = _name.Text?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(name))
        {
            await DisplayAlert("还差一点", "给奖励起个名字吧。", "好");
            return;
        }

        // Unlike the chore editor there is no default here: missing, non-numeric, zero or negative
        // points keep the page open with a warning.
        if (!int.TryParse(_points.Text, out var points) || points <= 0)
        {
            await DisplayAlert("积分不对", "请填一个大于 0 的积分数。", "好");
            return;
        }

        var reward = new ChoreReward
        {
            Id = _existing?.Id ?? string.Empty,
            Emoji = string.IsNullOrWhiteSpace(_emoji.Text) ? "🎁" : _emoji.Text.Trim(),
            Name = name,
            Points = Math.Clamp(points, 1, 9999),
            Description = _desc.Text?.Trim() ?? string.Empty,
            Custom = _existing?.Custom ?? true,
        };

        await CloseAsync(reward);
    }

    private async Task CloseAsync(ChoreReward? result)
    {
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
