using System.Linq;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.Pages;

public partial class MindReadGamePage : ContentPage
{
    /// <summary>
    /// Runs once when the type is first used; First throws if the catalog has no MindRead entry.
    /// </summary>
    private static readonly GameInfo Game = GameCatalog.All.First(g => g.Type == GameType.MindRead);

    private readonly StarfieldDrawable _starfield = new();
    private readonly List<bool> _answers = new();
    private MindReadLevel _level = MindReadLevel.Hard;
    private int[][] _cards = Array.Empty<int[]>();
    private int _index;
    private int _answer;
    private bool _settled;
    private bool _learned;
    private bool _busy;

    public MindReadGamePage()
    {
        InitializeComponent();
        Microsoft.Maui.Controls.NavigationPage.SetHasNavigationBar(this, false);
        StarView.Drawable = _starfield;
        BuildLevelBar();
        SelectLevel(MindReadLevel.Hard);
    }

    // ---------- 选难度 ----------

    private void BuildLevelBar()
    {
        foreach (var l in new[] { MindReadLevel.Easy, MindReadLevel.Medium, MindReadLevel.Hard })
            LevelBar.Children.Add(BuildLevelChip(l));
    }

    private View BuildLevelChip(MindReadLevel level)
    {
        var name = new Label { Text = MindReadEngine.LevelName(level), FontSize = 14, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
        // The level's integer value is the top of its number range, which always starts at 1.
        var range = new Label { Text = $"1 ~ {(int)level}", FontSize = 10.5, HorizontalTextAlignment = TextAlignment.Center };

        var border = new Border
        {
            ClassId = ((int)level).ToString(),
            Padding = new Thickness(15, 9),
            StrokeThickness = 1.5,
            BackgroundColor = Color.FromArgb("#12000000"),
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 14 },
            Content = new VerticalStackLayout { Spacing = 2, Children = { name, range } }
        };

        var tap = new TapGestureRecognizer();
        tap.Tapped += (_, _) => { SfxClick(); SelectLevel(level); };
        border.GestureRecognizers.Add(tap);
        return border;
    }

    private void SelectLevel(MindReadLevel level)
    {
        _level = level;
        IntroText.Text =
            $"在心里想一个 1 ~ {(int)level} 的数字，别说出来。\n" +
            $"我出 {MindReadEngine.CardCountFor(level)} 张卡片，你只要回答「在」或「不在」。\n" +
            $"六次之后，我就知道你想的是几。";

        foreach (var border in LevelBar.Children.OfType<Border>())
        {
            // ClassId holds the level's integer value, which is the only link between a chip and
            // its level.
            var on = border.ClassId == ((int)level).ToString();
            border.BackgroundColor = on ? Color.FromArgb("#33254F") : Color.FromArgb("#12000000");
            border.Stroke = on ? Color.FromArgb("#FFD54F") : Color.FromArgb("#3E3480");
            if (border.Content is VerticalStackLayout st && st.Children.Count >= 2)
            {
                if (st.Children[0] is Label l1) l1.TextColor = on ? Color.FromArgb("#FFD54F") : Color.FromArgb("#9C92CC");
                if (st.Children[1] is Label l2) l2.TextColor = on ? Color.FromArgb("#E8DFFF") : Color.FromArgb("#6F66A0");
            }
        }
    }

    private void OnStart(object? sender, EventArgs e)
    {
        if (_busy) return;
        SfxClick();
        // A new card set is built at every start, so changing the level between rounds takes
        // effect.
        _cards = MindReadEngine.CardsFor(_level);
        _answers.Clear();
        _index = 0;
        StageIntro.IsVisible = false;
        StageReveal.IsVisible = false;
        StageSecret.IsVisible = false;
        StageCard.IsVisible = true;
        CardFrame.Opacity = 1;
        CardFrame.Scale = 1;
        ShowCard();
    }

    private void ShowCard()
    {
        StepLabel.Text = $"第 {_index + 1} / {_cards.Length} 张";
        NumberGrid.Children.Clear();
        NumberGrid.RowDefinitions.Clear();
        NumberGrid.ColumnDefinitions.Clear();

        var numbers = _cards[_index];
        // Up to 16 numbers fit in 4 wide columns; larger cards switch to 5 narrower columns with
        // smaller text so they stay within the frame.
        int columns = numbers.Length <= 16 ? 4 : 5;
        double chipWidth = columns == 4 ? 60 : 48;
        double chipHeight = columns == 4 ? 48 : 42;
        double fontSize = columns == 4 ? 22 : 18;

        for (int c = 0; c < columns; c++)
            NumberGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        // This is ceiling division for the row count; for example, 32 numbers in 5 columns gives
        // (32 + 4) / 5 = 7 rows, and the last row is partly filled.
        for (int r = 0; r < (numbers.Length + columns - 1) / columns; r++)
            NumberGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        for (int i = 0; i < numbers.Length; i++)
            NumberGrid.Add(NumberChip(numbers[i], chipWidth, chipHeight, fontSize), i % columns, i / columns);

        HintLabel.Text = _index == 0 ? "慢慢看，看到就告诉我" : $"第 {_index + 1} 张，慢慢找";
    }

    private static View NumberChip(int number, double width, double height, double fontSize)
        => new Border
        {
            WidthRequest = width,
            HeightRequest = height,
            BackgroundColor = Color.FromArgb("#2A2058"),
            Stroke = Color.FromArgb("#4A3E8C"),
            StrokeThickness = 1,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 10 },
            Content = new Label
            {
                Text = number.ToString(),
                FontSize = fontSize,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#F3EEFF"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            }
        };

    // ---------- 答题 ----------

    private async void OnYes(object? sender, EventArgs e) => await AnswerAsync(true);
    private async void OnNo(object? sender, EventArgs e) => await AnswerAsync(false);

    private async Task AnswerAsync(bool onCard)
    {
        // Checking StageCard.IsVisible also drops taps that arrive after the reveal has hidden the
        // card stage.
        if (_busy || !StageCard.IsVisible) return;
        // Set before the first await so that repeated taps during the animation are ignored;
        // otherwise one card could record two answers and skip ahead.
        _busy = true;
        PlayTone(onCard);
        Haptic();

        // The card is scaled and faded out before the answer is recorded and the next card is
        // drawn, so the numbers change while the card is nearly invisible.
        await CardFrame.ScaleTo(onCard ? 1.02 : 0.98, 70);
        await CardFrame.FadeTo(0.12, 90);

        _answers.Add(onCard);
        _index++;

        // _index equals the number of answers given; the reveal runs only once every card has been
        // answered.
        if (_index < _cards.Length)
        {
            ShowCard();
            await CardFrame.FadeTo(1, 150);
            await CardFrame.ScaleTo(1, 80);
            _busy = false;
            return;
        }

        await CardFrame.FadeTo(1, 80);
        await CardFrame.ScaleTo(1, 60);
        // This is cleared before the reveal runs, but the reveal hides StageCard first, so the
        // guard above still blocks any further answers.
        _busy = false;
        await RevealAsync();
    }

    private async void OnForgot(object? sender, EventArgs e)
    {
        SfxClick();
        if (!await DisplayAlert("没关系", "是不是记混了？我们重新开始，这次把它记牢一点。", "重新开始", "再想想"))
            return;

        // Only the progress is cleared; the chosen level stays, and the cards are rebuilt at the
        // next start.
        _answers.Clear();
        _index = 0;
        StepLabel.Text = "";
        StageCard.IsVisible = false;
        StageIntro.IsVisible = true;
    }

    // ---------- 揭晓 ----------

    private async Task RevealAsync()
    {
        _answer = MindReadEngine.Reveal(_answers);
        StageCard.IsVisible = false;
        StageReveal.IsVisible = true;
        StepLabel.Text = "";

        AnswerLabel.FontSize = 84;
        AnswerLabel.Text = "?";
        AnswerLabel.Scale = 1;
        RevealLine.Text = "";

        BallLabel.Scale = 0.72;
        await BallLabel.ScaleTo(1.08, 260, Easing.CubicOut);
        await BallLabel.ScaleTo(1, 150);

        // Mismatch happens in two cases: the sum is 0 because every answer was "no", or it is
        // larger than the range's top value because an answer was wrong.
        if (!MindReadEngine.IsPlausible(_answer, _level))
        {
            ShowMismatch();
            return;
        }

        SecretBtn.IsVisible = true;
        DoneBtn.IsVisible = true;
        RetryBtn.IsVisible = false;

        // 数字一路跳出来，模仿它「想」的过程。
        for (int i = 0; i < 12; i++)
        {
            // Next uses an exclusive upper bound, so +1 lets the flicker include the top number
            // itself; for example, level 63 gives values from 1 to 63.
            AnswerLabel.Text = Random.Shared.Next(1, (int)_level + 1).ToString();
            await Task.Delay(55);
        }
        AnswerLabel.Text = _answer.ToString();
        SfxWin();
        Haptic();
        await AnswerLabel.ScaleTo(1.18, 150, Easing.CubicOut);
        await AnswerLabel.ScaleTo(1, 210);

        RevealLine.Text = $"你回答了 {_answers.Count} 次，\n可卡片从头到尾都是背对我的。";
    }

    private void ShowMismatch()
    {
        AnswerLabel.FontSize = 58;
        AnswerLabel.Text = "🤔";
        RevealLine.Text = _answer == 0
            ? $"六张卡片你都说「不在」——那它就不在 1 ~ {(int)_level} 里面了。\n我猜，可能有一张记混了。"
            : $"加起来是 {_answer}，比 1 ~ {(int)_level} 里最大的数字还大。\n我猜，可能有一张记混了。";
        SecretBtn.IsVisible = false;
        DoneBtn.IsVisible = false;
        RetryBtn.IsVisible = true;
    }

    private void OnRetry(object? sender, EventArgs e)
    {
        SfxClick();
        ResetRound();
    }

    private void OnShowSecret(object? sender, EventArgs e)
    {
        SfxClick();
        _learned = true;
        BuildSecret();
        StageReveal.IsVisible = false;
        StageSecret.IsVisible = true;
    }

    private void BuildSecret()
    {
        SecretIntroLabel.Text = MindReadEngine.SecretIntro(_level);
        SecretBox.Children.Clear();

        SecretBox.Children.Add(new Label
        {
            Text = $"{MindReadEngine.SumText(_answer)} = {_answer}",
            FontSize = 20,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#FFD54F"),
            HorizontalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.WordWrap
        });

        // 把六张卡片各自的代号列出来，孩子一眼看清「卡片 2 + 卡片 4 + 卡片 6」。
        var grid = new Grid { ColumnSpacing = 6, RowSpacing = 6, HorizontalOptions = LayoutOptions.Center };
        for (int i = 0; i < _cards.Length; i++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            // _answers[i] is the reply to _cards[i]; this relies on the reveal having run only
            // after every card was answered.
            grid.Add(CardStateChip(i, _answers[i]), i, 0);
        }
        SecretBox.Children.Add(grid);

        SecretTipLabel.Text =
            "你可以在纸上试一个数字：先看它在哪几张卡片上，\n再把那几张的代号加起来——每次都会对上。\n\n下次让爸爸妈妈想一个数字，你来当魔法师。";
    }

    private static View CardStateChip(int index, bool onCard)
    {
        // Each card's weight is the code value shown to the child; the answered cards' weights add
        // up to the answer.
        int weight = MindReadEngine.Weights[index];
        var chip = new Border
        {
            WidthRequest = 40,
            HeightRequest = 60,
            BackgroundColor = onCard ? Color.FromArgb("#FFD54F") : Color.FromArgb("#1A1440"),
            Stroke = onCard ? Color.FromArgb("#FFE082") : Color.FromArgb("#3E3480"),
            StrokeThickness = 1,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 11 },
            Content = new VerticalStackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label
                    {
                        Text = weight.ToString(),
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = onCard ? Color.FromArgb("#2A2200") : Color.FromArgb("#6F66A0"),
                        HorizontalTextAlignment = TextAlignment.Center
                    },
                    new Label
                    {
                        Text = onCard ? "在" : "不在",
                        FontSize = 9.5,
                        TextColor = onCard ? Color.FromArgb("#4A3A00") : Color.FromArgb("#4E4580"),
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                }
            }
        };
        return chip;
    }

    private async void OnLearnDone(object? sender, EventArgs e)
    {
        SfxClick();
        await SettleAsync(4);
    }

    private async void OnFinish(object? sender, EventArgs e)
    {
        SfxClick();
        // Opening the explanation earlier in this round raises the reward from 3 to 4 stars, even
        // if the child then finishes from the secret stage's home button.
        await SettleAsync(_learned ? 4 : 3);
    }

    private async Task SettleAsync(int stars)
    {
        // Settle runs at most once per round, so the Back button and the Done button cannot both
        // award stars. The flag is reset only by ResetRound, which runs from the reward callback
        // or from Retry.
        if (_settled) return;
        _settled = true;

        string head = stars >= 4
            ? $"读到了 {_answer}，还看懂了「代号相加」"
            : $"读到了 {_answer}";
        string detail = stars >= 4
            ? "你已经知道秘密了：不是读心，是 1、2、4、8、16、32 这几个代号。下次可以给爸爸妈妈表演。"
            : "你一次都没说出口，我还是找到了它。想知道为什么的话，点「这是怎么做到的」。";

        await RewardWatcher.ShowForGameAsync(this, Game, stars, head, detail, () =>
        {
            ResetRound();
            return Task.CompletedTask;
        });
    }

    private void ResetRound()
    {
        _settled = false;
        _learned = false;
        _answers.Clear();
        _index = 0;
        _answer = 0;

        StepLabel.Text = "";
        StageCard.IsVisible = false;
        StageReveal.IsVisible = false;
        StageSecret.IsVisible = false;
        StageIntro.IsVisible = true;

        AnswerLabel.FontSize = 84;
        AnswerLabel.Text = "?";
        AnswerLabel.Scale = 1;
        CardFrame.Opacity = 1;
        CardFrame.Scale = 1;
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        // Leaving from the reveal (with a valid answer) or secret stage counts as finishing the
        // round. Leaving from the secret stage earns 4 stars, and leaving from the reveal stage earns 3.
        if (!_settled && MindReadEngine.IsPlausible(_answer, _level) && (StageReveal.IsVisible || StageSecret.IsVisible))
        {
            await SettleAsync(StageSecret.IsVisible ? 4 : 3);
            return;
        }
        await Navigation.PopAsync();
    }

    protected override bool OnBackButtonPressed()
    {
        if (!_settled && MindReadEngine.IsPlausible(_answer, _level) && (StageReveal.IsVisible || StageSecret.IsVisible))
        {
            // The override must return synchronously, so settling starts without being awaited,
            // and returning true keeps the page open.
            _ = SettleAsync(StageSecret.IsVisible ? 4 : 3);
            return true;
        }
        return base.OnBackButtonPressed();
    }

    // ---------- 声音与震动 ----------

    private static void PlayTone(bool onCard)
    {
        try
        {
            var svc = ServiceProvider.Get<ISoundService>();
            // 「在」是上扬的两下「读到你了」，「不在」是一下平稳的确认。
            if (onCard) svc.PlayNotes((740, 80), (988, 90));
            else svc.PlayNotes((392, 110));
        }
        catch { }
    }

    /// <summary>
    /// Sound failures are swallowed so that a missing or broken audio service never interrupts the
    /// game.
    /// </summary>
    private static void SfxClick() { try { ServiceProvider.Get<ISoundService>().PlayClick(); } catch { } }
    private static void SfxWin() { try { ServiceProvider.Get<ISoundService>().PlayWin(); } catch { } }

    private static void Haptic()
    {
        try { Microsoft.Maui.Devices.HapticFeedback.Default.Perform(Microsoft.Maui.Devices.HapticFeedbackType.Click); }
        catch { }
    }

    // ---------- 时长上限 ----------

    protected override void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            var st = ServiceProvider.Get<IScreenTimeService>();
            // The handler is added on every appearance and removed on disappearance, so it never
            // stacks and a hidden page does not react.
            st.LimitReached += OnLimitReached;
            // The lockout is checked right away as well, in case the limit was already reached
            // before this page appeared.
            if (st.IsLockedOut) _ = GoLockoutAsync();
        }
        catch { }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        try { ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached; }
        catch { }
    }

    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // Prevents a second lockout page when the limit event and the appearance check both fire.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
