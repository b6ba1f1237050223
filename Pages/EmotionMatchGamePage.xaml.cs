using KidsSafeDesktop.Models;
using KidsSafeDesktop.Helpers;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.Pages;

/// <summary>表情配对：10 题 → 4 选 1 → 答错当场给出正确答案 → 小结奖章。</summary>
public partial class EmotionMatchGamePage : ContentPage
{
    private const int QuizCount = 10;

    private readonly IReadOnlyList<EmotionCard> _all = SpecialTrainingData.Emotions;
    private readonly Random _rnd = new();
    private readonly List<EmotionCard> _queue = new();

    private string _answer = "";
    private int _index;
    private int _correct;
    private bool _locked;
    private bool _started;

    public EmotionMatchGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing fires again when returning to this page; without this check the game would
        // restart mid-way.
        if (_started)
        {
            return;
        }
        _started = true;
        BuildQueue();
        NextQuestion();
    }

    private void NextQuestion()
    {
        // Ends after QuizCount rounds, or early if the queue runs dry.
        if (_index >= QuizCount || _queue.Count == 0)
        {
            _ = FinishAsync();
            return;
        }

        _index++;
        ProgressLabel.Text = $"第 {_index} / {QuizCount} 题";
        FeedbackLabel.Text = "";

        var card = _queue[0];
        _queue.RemoveAt(0);
        _answer = card.Name;

        FaceLabel.Text = card.Face;
        SceneLabel.Text = card.Scene;

        // The correct name goes in first so it is always among the options; the shuffle below
        // hides its slot.
        var names = new List<string> { card.Name };
        var guard = 0;
        // Fewer than four distinct names in the deck would loop forever without the guard; after
        // 120 draws the round shows fewer buttons.
        while (names.Count < 4 && guard++ < 120)
        {
            var pick = _all[_rnd.Next(_all.Count)];
            if (!names.Any(n => n == pick.Name))
            {
                names.Add(pick.Name);
            }
        }

        // Fisher-Yates shuffle: j is drawn from 0..i, so every order of the options is equally
        // likely.
        for (var i = names.Count - 1; i > 0; i--)
        {
            var j = _rnd.Next(i + 1);
            (names[i], names[j]) = (names[j], names[i]);
        }

        BuildOptions(names);
    }

    private void BuildOptions(List<string> names)
    {
        OptionsGrid.Children.Clear();
        for (var i = 0; i < names.Count && i < 4; i++)
        {
            var b = new Button
            {
                Text = names[i],
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromArgb("#EDE7F6"),
                TextColor = Color.FromArgb("#4527A0"),
                CornerRadius = 20,
                HeightRequest = 82,
                CommandParameter = names[i],
            };
            Microsoft.Maui.Controls.SemanticProperties.SetDescription(b, names[i]);
            b.Clicked += OnOptionClicked;
            Grid.SetRow(b, i / 2);
            Grid.SetColumn(b, i % 2);
            OptionsGrid.Children.Add(b);
        }
    }

    private async void OnOptionClicked(object? sender, EventArgs e)
    {
        if (_locked || sender is not Button btn)
        {
            return;
        }

        var chosen = btn.CommandParameter?.ToString() ?? "";
        // Set before any await so taps during the 1100 ms feedback pause are ignored.
        _locked = true;

        if (chosen == _answer)
        {
            _correct++;
            KidsSafeDesktop.Helpers.A11y.Success();
            btn.Text = $"✅ {chosen}";
            btn.BackgroundColor = Color.FromArgb("#C8E6C9");
            btn.TextColor = Color.FromArgb("#1B5E20");
            FeedbackLabel.Text = $"✅ 对，这是「{_answer}」";
            await KidsSafeDesktop.Helpers.A11y.SayAsync(_answer);
        }
        else
        {
            KidsSafeDesktop.Helpers.A11y.Fail();
            btn.Text = $"❌ {chosen}";
            btn.BackgroundColor = Color.FromArgb("#FFE0B2");
            btn.TextColor = Color.FromArgb("#E65100");

            // A wrong pick also marks the right button, so the child sees the answer before the
            // round moves on.
            foreach (var child in OptionsGrid.Children)
            {
                if (child is Button b && b.CommandParameter?.ToString() == _answer)
                {
                    b.Text = $"✅ {_answer}";
                    b.BackgroundColor = Color.FromArgb("#C8E6C9");
                    b.TextColor = Color.FromArgb("#1B5E20");
                }
            }

            FeedbackLabel.Text = $"再想想，正确的是「{_answer}」";
        }

        await Task.Delay(1100);
        _locked = false;
        // The page may have been popped during the delay; without this check a new round would be
        // drawn on a page that is gone.
        if (IsLoaded)
        {
            NextQuestion();
        }
    }

    private async Task FinishAsync()
    {
        ResultLayer.IsVisible = true;
        // Out of 10: 9 or more gets the top title, 6 to 8 the middle one, 5 or fewer the gentle
        // one.
        ResultTitle.Text = _correct >= 9 ? "很会看表情！" : _correct >= 6 ? "不错，继续练" : "慢慢来，多说说感受";
        ResultDetail.Text = $"共 {QuizCount} 题，答对 {_correct} 题";
        await KidsSafeDesktop.Helpers.A11y.SayAsync($"练完啦，答对{_correct}题，一共{QuizCount}题");
    }

    private void OnReplayAll(object? sender, EventArgs e)
    {
        ResultLayer.IsVisible = false;
        _index = 0;
        _correct = 0;
        BuildQueue();
        NextQuestion();
    }

    private void BuildQueue()
    {
        _queue.Clear();
        foreach (var c in _all)
        {
            _queue.Add(c);
        }
        for (var i = _queue.Count - 1; i > 0; i--)
        {
            var j = _rnd.Next(i + 1);
            (_queue[i], _queue[j]) = (_queue[j], _queue[i]);
        }
        // A deck smaller than QuizCount is padded by cycling it in its original order, e.g. 7
        // cards give queue positions 8 to 10 from cards 1 to 3.
        var pad = 0;
        while (_queue.Count < QuizCount && _all.Count > 0)
        {
            _queue.Add(_all[pad++ % _all.Count]);
        }
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
