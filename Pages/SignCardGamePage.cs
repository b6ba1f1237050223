using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

/// <summary>看手语卡片学词语（支持练一练：看图选词）。</summary>
public partial class SignCardGamePage : ContentPage
{
    private const int QuizCount = 8;
    private readonly IReadOnlyList<SignWord> _words = SpecialTrainingData.SignWords;
    private readonly Random _rnd = new();

    private int _cardIndex;
    private int _quizIndex;
    private int _correct;
    private bool _locked;
    private bool _inQuiz;
    private string _answer = "";

    public SignCardGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        ShowCard(0);
    }

    private void ShowCard(int index)
    {
        if (_words.Count == 0) return;
        // Double modulo keeps the index in range when stepping back from 0: with 10 words, index
        // -1 gives ((-1 % 10) + 10) % 10 = 9.
        _cardIndex = ((index % _words.Count) + _words.Count) % _words.Count;
        var c = _words[_cardIndex];
        CardEmoji.Text = c.Emoji;
        CardWord.Text = c.Word;
        CardPinyin.Text = c.Pinyin;
        CardHand.Text = c.HandShape;
        CardMouth.Text = c.MouthHint;
        ServiceProvider.Get<ISoundService>().PlayClick();
    }

    private void OnNextCard(object sender, EventArgs e) => ShowCard(_cardIndex + 1);
    private void OnPrevCard(object sender, EventArgs e) => ShowCard(_cardIndex - 1);

    private void OnToggleMode(object sender, EventArgs e)
    {
        if (_inQuiz) SwitchToLearn();
        else StartQuiz();
    }

    private void SwitchToLearn()
    {
        _inQuiz = false;
        LearnView.IsVisible = true;
        QuizView.IsVisible = false;
        ResultLayer.IsVisible = false;
        ModeButton.Text = "练一练";
    }

    private void OnStartQuiz(object sender, EventArgs e) => StartQuiz();

    private void OnRestartQuiz(object sender, EventArgs e) => StartQuiz();

    private void StartQuiz()
    {
        // Needs at least three words so every question can offer three different options.
        if (_words.Count < 3) return;
        _inQuiz = true;
        LearnView.IsVisible = false;
        QuizView.IsVisible = true;
        ResultLayer.IsVisible = false;
        ModeButton.Text = "看卡片";
        _quizIndex = 0;
        _correct = 0;
        QuizFeedback.Text = "";
        NextQuestion();
    }

    private void NextQuestion()
    {
        // _quizIndex counts questions already shown, so with QuizCount 8 the result appears only
        // after the eighth answer moves on.
        if (_quizIndex >= QuizCount)
        {
            // Fire-and-forget: the result layer is set before the first await, and speech
            // continues in the background.
            _ = FinishAsync();
            return;
        }

        _quizIndex++;
        QuizProgress.Text = $"第 {_quizIndex} / {QuizCount} 题";
        QuizFeedback.Text = "";
        var q = _words[_rnd.Next(_words.Count)];
        _answer = q.Word;

        var opts = new List<SignWord> { q };
        var guard = 0;
        // Draws until three distinct words are held or 80 draws pass, so a list where few words
        // are distinct still ends, possibly with fewer than three options.
        while (opts.Count < 3 && guard++ < 80)
        {
            var w = _words[_rnd.Next(_words.Count)];
            if (!opts.Any(o => o.Word == w.Word)) opts.Add(w);
        }
        // Fisher–Yates shuffle so the correct word is not always the first button; j ranges over
        // 0..i inclusive.
        for (var i = opts.Count - 1; i > 0; i--)
        {
            var j = _rnd.Next(i + 1);
            (opts[i], opts[j]) = (opts[j], opts[i]);
        }

        QuizEmoji.Text = q.Emoji;
        QuizHand.Text = q.HandShape;
        BuildOptions(opts);
    }

    private void BuildOptions(List<SignWord> opts)
    {
        OptionsHost.Children.Clear();
        foreach (var o in opts)
        {
            var b = new Button
            {
                Text = $"{o.Word}   {o.Pinyin}",
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Colors.White,
                TextColor = Color.FromArgb("#00695C"),
                CornerRadius = 18,
                HeightRequest = 66,
                CommandParameter = o.Word
            };
            SemanticProperties.SetDescription(b, o.Word);
            b.Clicked += OnOptionClicked;
            OptionsHost.Children.Add(b);
        }
    }

    private async void OnOptionClicked(object sender, EventArgs e)
    {
        if (_locked || sender is not Button btn) return;
        var picked = btn.CommandParameter?.ToString() ?? "";
        // Locks before any await so taps during the one-second pause are ignored and cannot score
        // one question twice.
        _locked = true;
        if (picked == _answer)
        {
            _correct++;
            A11y.Success();
            btn.BackgroundColor = Color.FromArgb("#A5D6A7");
            btn.TextColor = Colors.White;
            QuizFeedback.Text = $"✅ 对了！就是「{_answer}」";
            await A11y.SayAsync(_answer);
        }
        else
        {
            A11y.Fail();
            btn.BackgroundColor = Color.FromArgb("#FFCDD2");
            QuizFeedback.Text = $"再看一看，正确的是「{_answer}」";
            foreach (var child in OptionsHost.Children)
            {
                if (child is Button b && b.CommandParameter?.ToString() == _answer)
                {
                    b.BackgroundColor = Color.FromArgb("#C8E6C9");
                    b.TextColor = Color.FromArgb("#1B5E20");
                    break;
                }
            }
        }
        await Task.Delay(1000);
        _locked = false;
        // The page may have been left or switched back to learn mode during the delay; advancing
        // then would rebuild a quiz nobody is showing.
        if (IsLoaded && _inQuiz) NextQuestion();
    }

    private async Task FinishAsync()
    {
        ResultLayer.IsVisible = true;
        // Seven or more of eight earns the top title, five or six the middle one.
        ResultTitle.Text = _correct >= 7 ? "认得真准！" : _correct >= 5 ? "不错，再巩固一下" : "多看看卡片再来";
        ResultDetail.Text = $"共 {QuizCount} 题，答对 {_correct} 题";
        await A11y.SayAsync($"练完啦，答对{_correct}题，一共{QuizCount}题");
    }

    private async void OnBack(object sender, EventArgs e) => await Navigation.PopAsync();
}
