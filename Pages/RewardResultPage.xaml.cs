using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Layouts;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 通用的小游戏结果页。一关结束之后会跳转到这里，把本局的结果展示给孩子看。
/// 展示内容：动画表情 + 标题 + 评语 + 评星 + 奖励颗数 + 累计/今天 + 连续天数 + 新勋章 + 下一关提示。
/// </summary>
public partial class RewardResultPage : ContentPage
{
    private readonly RewardOutcome _outcome;
    private readonly AwardResult _award;
    private readonly Func<Task>? _onReplay;
    /// <summary>
    /// OnAppearing fires again when the child comes back from the star board, so this flag keeps
    /// the entrance animation to the first showing only.
    /// </summary>
    private bool _animated;

    public RewardResultPage(RewardOutcome outcome, AwardResult award, Func<Task>? onReplay = null)
    {
        InitializeComponent();
        // The page draws its own close button and title, so the system navigation bar is hidden.
        NavigationPage.SetHasNavigationBar(this, false);
        _outcome = outcome;
        _award = award;
        _onReplay = onReplay;
        Bind();
    }

    private void Bind()
    {
        EmojiLabel.Text = _outcome.Emoji;
        TitleLabel.Text = _outcome.Title;
        HeadlineLabel.Text = _outcome.Headline;
        DetailLabel.Text = _outcome.Detail;
        CaptionLabel.Text = StarCenter.KindName(_outcome.Kind) + " · 本局结束";
        TotalPill.Text = $"⭐ {_award.Total}";

        AwardLabel.Text = _outcome.HasAward ? $"+{_outcome.Award} 颗星星" : "继续加油！";
        LedgerLabel.Text = $"一共 {_award.Total} 颗 · 今天 {_award.Today} 颗";

        // The streak only appears from two days on; a single day leaves the label empty.
        StreakLabel.Text = _award.Streak >= 2 ? $"🔥 {_award.Streak} 天" : string.Empty;

        // 评语：优先用结果自带的，否则按星数给一句兜底的话
        EncourageLabel.Text = string.IsNullOrWhiteSpace(_outcome.Encourage)
            ? BuildFallback()
            : _outcome.Encourage;

        NextTipLabel.Text = _outcome.NextTip;
        NextTipLabel.IsVisible = !string.IsNullOrWhiteSpace(_outcome.NextTip);

        BuildStars();
        BuildBadges();
    }

    /// <summary>结果里没有评语时，按星数给一个稳妥的默认评论。</summary>
    private string BuildFallback()
    {
        // Any star count not listed, including 0 or a negative, gets the gentlest message.
        return _outcome.Stars switch
        {
            5 => "你这次做得又快又准，说明真的掌握了。给自己鼓个掌！",
            4 => "已经很棒了，只差一点点就满分，下次注意更细心就好。",
            3 => "完成了一局就是进步。玩得开心，比赢更重要。",
            2 => "有点难，但你没有放弃。慢慢来，多试几次就会了。",
            _ => "愿意尝试就很勇敢。先休息一下，下次再来挑战。",
        };
    }

    private void BuildStars()
    {
        StarRow.Children.Clear();
        for (int i = 0; i < 5; i++)
        {
            // Any Stars value of 5 or more lights all five stars, and 0 or less lights none.
            bool lit = i < _outcome.Stars;
            var star = new Label
            {
                Text = lit ? "⭐" : "☆",
                FontSize = 26,
                TextColor = lit ? Color.FromArgb("#FFC107") : Color.FromArgb("#DCD4BE"),
                Scale = 0,
                Opacity = 0,
            };
            StarRow.Children.Add(star);
        }
    }

    private void BuildBadges()
    {
        BadgeHost.Children.Clear();
        var badges = _award.NewBadges;
        // The badge section and its header appear only when at least one new badge was earned.
        BadgeHost.IsVisible = badges.Count > 0;
        if (badges.Count == 0)
        {
            return;
        }

        BadgeHost.Children.Add(new Label
        {
            Text = "🎖️ 解锁新勋章",
            FontSize = 15,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#8A6D00"),
            Margin = new Thickness(4, 4, 0, 0),
        });

        foreach (var badge in badges)
        {
            var card = new Frame
            {
                Padding = new Thickness(14, 10),
                CornerRadius = 16,
                HasShadow = false,
                BackgroundColor = Color.FromArgb("#FFF3C4"),
                BorderColor = Color.FromArgb("#FFD54F"),
            };
            var row = new HorizontalStackLayout { Spacing = 10 };
            row.Children.Add(new Label { Text = badge.Emoji, FontSize = 26, VerticalOptions = LayoutOptions.Center });
            var texts = new VerticalStackLayout { Spacing = 1, VerticalOptions = LayoutOptions.Center };
            texts.Children.Add(new Label { Text = badge.Name, FontSize = 15.5, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#7A5A00") });
            texts.Children.Add(new Label { Text = badge.Description, FontSize = 12, TextColor = Color.FromArgb("#9C8646") });
            row.Children.Add(texts);
            card.Content = row;
            BadgeHost.Children.Add(card);
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_animated)
        {
            return;
        }
        _animated = true;

        try
        {
            // 表情泡出场
            EmojiBubble.Scale = 0.5;
            EmojiBubble.Opacity = 0;
            await Task.WhenAll(
                EmojiBubble.ScaleTo(1.08, 320, Easing.CubicOut),
                EmojiBubble.FadeTo(1, 260));
            await EmojiBubble.ScaleTo(1.0, 140, Easing.CubicIn);

            // 星星依次蹦出来
            foreach (var child in StarRow.Children)
            {
                if (child is Label star)
                {
                    star.Scale = 0.2;
                    star.Opacity = 0;
                    _ = star.FadeTo(1, 220);
                    // ContinueWith runs off the UI thread, so the settle-back scale to 1.0 is sent
                    // back to the main thread.
                    _ = star.ScaleTo(1.25, 220, Easing.CubicOut).ContinueWith(_ =>
                        MainThread.BeginInvokeOnMainThread(async () => await star.ScaleTo(1.0, 120)));
                    // The 140 ms gap staggers the stars: the fifth starts about 560 ms after the
                    // first, and each pop overlaps the next.
                    await Task.Delay(140);
                }
            }

            // 奖励卡片弹出
            AwardCard.Scale = 0.92;
            AwardCard.Opacity = 0;
            // The fade is not awaited, so it runs alongside the scale-up.
            _ = AwardCard.FadeTo(1, 240);
            await AwardCard.ScaleTo(1.0, 260, Easing.CubicOut);

            // 撒一把碎纸
            FireConfetti();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>撒一阵碎纸：随机起点、随机时长和旋转。</summary>
    private void FireConfetti()
    {
        var rng = new Random();
        string[] emojis = { "🎉", "⭐", "✨", "🌟", "🎊", "💫", "🎈", "🏆" };
        // Before layout, Width is 0, so 360 is used. The x range is width minus the 44-wide label,
        // so a piece stays on screen: at 360 the left edge falls between 0 and 316.
        double width = Width > 0 ? Width : 360;
        for (int i = 0; i < 16; i++)
        {
            var lbl = new Label
            {
                Text = emojis[rng.Next(emojis.Length)],
                FontSize = 18 + rng.Next(14),
                Opacity = 0,
            };
            AbsoluteLayout.SetLayoutBounds(lbl, new Rect(rng.NextDouble() * Math.Max(width - 44, 40), -50, 44, 44));
            AbsoluteLayout.SetLayoutFlags(lbl, AbsoluteLayoutFlags.None);
            ConfettiLayer.Children.Add(lbl);

            // Pieces start at y = -50 and fall 80 past the page height, so they leave the bottom
            // edge before they are removed. Before layout, 700 is used.
            double targetY = Height > 0 ? Height + 80 : 700;
            // Each fall lasts 1500 to 2399 ms. The rotation uses the same duration so it ends when
            // the piece lands.
            uint duration = (uint)(1500 + rng.Next(0, 900));
            _ = lbl.TranslateTo(0, targetY, duration, Easing.CubicIn).ContinueWith(_ =>
                MainThread.BeginInvokeOnMainThread(() => ConfettiLayer.Children.Remove(lbl)));
            _ = lbl.FadeTo(0.95, 180);
            _ = lbl.RotateTo(rng.Next(-360, 360), duration);
        }
    }

    private async void OnClose(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void OnReplay(object? sender, EventArgs e)
    {
        if (_onReplay is not null)
        {
            try
            {
                await _onReplay();
            }
            catch (Exception)
            {
            }
        }
        // Popping only happens when this page is not the root of the stack.
        if (Navigation.NavigationStack.Count > 1)
        {
            await Navigation.PopAsync();
        }
    }

    private async void OnStarBoard(object? sender, EventArgs e)
    {
        await Navigation.PushAsync(new StarBoardPage());
    }

    private async void OnBackToHub(object? sender, EventArgs e)
    {
        // 回到小游戏首页：把中间所有页面都弹掉
        // A popped page no longer sees the stack, so the pages under this one are removed first
        // and this page is popped last.
        var stack = Navigation.NavigationStack;
        for (int i = stack.Count - 2; i >= 2; i--)
        {
            Navigation.RemovePage(stack[i]);
        }
        if (Navigation.NavigationStack.Count > 2)
        {
            await Navigation.PopAsync(false);
        }
    }
}
