using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

public partial class EnglishStudyPage : ContentPage
{
    static readonly Color OptBg = Color.FromArgb("#E1F5FE");
    static readonly Color OptBgSel = Color.FromArgb("#7E57C2");
    static readonly Color OptText = Color.FromArgb("#311B92");
    static readonly Color CorrectBg = Color.FromArgb("#2E7D32");
    static readonly Color WrongBg = Color.FromArgb("#E53935");

    readonly EnglishStudyViewModel _vm;
    readonly List<Button> _catButtons = new();
    readonly Button[] _optButtons = new Button[4];

    public EnglishStudyPage(EnglishGrade grade)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);

        _vm = new EnglishStudyViewModel(grade);
        BindingContext = _vm;

        TitleLabel.Text = EnglishData.GradeTitle(grade) + " · 英语学习";

        BuildCategoryChips();

        // These are filled after the chips are built but before UpdateModeUI, which can read them
        // when the page opens in quiz mode.
        _optButtons[0] = BtnOpt0;
        _optButtons[1] = BtnOpt1;
        _optButtons[2] = BtnOpt2;
        _optButtons[3] = BtnOpt3;

        UpdateModeUI();
    }

    /// <summary>
    /// The parameterless constructor opens the first grade.
    /// </summary>
    public EnglishStudyPage() : this(EnglishGrade.Grade1) { }

    void BuildCategoryChips()
    {
        foreach (string cat in _vm.CategoryNames)
        {
            var btn = new Button
            {
                Text = cat,
                TextColor = OptText,
                BackgroundColor = OptBg,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                CornerRadius = 20,
                Padding = new Thickness(16, 8),
                BorderWidth = 0,
                CommandParameter = cat
            };
            btn.Clicked += OnCategoryTapped;
            CategoryStack.Children.Add(btn);
            _catButtons.Add(btn);
        }
        UpdateCategoryUI();
    }

    void UpdateCategoryUI()
    {
        foreach (Button btn in _catButtons)
        {
            // The chip's CommandParameter holds its category name, and the chip whose name matches
            // the view model's selection is highlighted.
            bool selected = btn.CommandParameter is string s && s == _vm.SelectedCategory;
            btn.BackgroundColor = selected ? OptBgSel : OptBg;
            btn.TextColor = selected ? Colors.White : OptText;
        }
    }

    void OnCategoryTapped(object? sender, EventArgs e)
    {
        if (sender is Button btn && btn.CommandParameter is string cat)
        {
            _vm.SelectedCategory = cat;
            UpdateCategoryUI();
        }
    }

    void OnModeLearn(object? sender, EventArgs e)
    {
        _vm.SwitchToLearn();
        UpdateModeUI();
    }

    void OnModeQuiz(object? sender, EventArgs e)
    {
        _vm.SwitchToQuiz();
        UpdateModeUI();
        LoadQuizQuestionUI();
    }

    void UpdateModeUI()
    {
        bool learn = _vm.IsLearn;
        BtnLearn.BackgroundColor = learn ? OptBgSel : Color.FromArgb("#EDE7F6");
        BtnLearn.TextColor = learn ? Colors.White : OptText;
        BtnQuiz.BackgroundColor = !learn ? OptBgSel : Color.FromArgb("#EDE7F6");
        BtnQuiz.TextColor = !learn ? Colors.White : OptText;

        // Entering quiz mode from here also resets the option buttons, so OnModeQuiz fills them
        // twice; a repeated call does no harm.
        if (!learn) LoadQuizQuestionUI();
    }

    void OnToggleMeaning(object? sender, EventArgs e) => _vm.ToggleMeaning();
    void OnLearnPrev(object? sender, EventArgs e) => _vm.LearnPrev();
    void OnLearnNext(object? sender, EventArgs e) => _vm.LearnNext();

    void OnSpeakCurrent(object? sender, EventArgs e)
    {
        if (_vm.IsQuiz && _vm.CurrentQuestion != null)
            SpeakAsync(_vm.CurrentQuestion.Word.Word);
        else if (_vm.LearnWord != null)
            SpeakAsync(_vm.LearnWord.Word);
    }

    void LoadQuizQuestionUI()
    {
        EnglishQuizQuestion? q = _vm.CurrentQuestion;
        if (q == null) return;
        for (int i = 0; i < _optButtons.Length; i++)
        {
            // A question with fewer than four options leaves the extra buttons blank, though they
            // stay enabled.
            _optButtons[i].Text = i < q.Options.Count ? q.Options[i] : string.Empty;
            _optButtons[i].BackgroundColor = OptBg;
            _optButtons[i].TextColor = OptText;
            _optButtons[i].IsEnabled = true;
        }
    }

    void OnOption0(object? sender, EventArgs e) => OnOptionTapped(0);
    void OnOption1(object? sender, EventArgs e) => OnOptionTapped(1);
    void OnOption2(object? sender, EventArgs e) => OnOptionTapped(2);
    void OnOption3(object? sender, EventArgs e) => OnOptionTapped(3);

    void OnOptionTapped(int idx)
    {
        EnglishQuizQuestion? q = _vm.CurrentQuestion;
        // An answered question ignores further taps, so the score and the chosen answer are
        // recorded once per question.
        if (q == null || q.Answered) return;

        // The answer is recorded first so that q.Chosen holds the tapped index when the colours
        // below are set.
        _vm.ChooseOption(idx);

        // The correct option is always green; the tapped option turns red only when it is wrong,
        // and the other options keep their colours.
        for (int i = 0; i < _optButtons.Length; i++)
        {
            _optButtons[i].IsEnabled = false;
            if (i == q.CorrectIndex)
            {
                _optButtons[i].BackgroundColor = CorrectBg;
                _optButtons[i].TextColor = Colors.White;
            }
            else if (i == q.Chosen)
            {
                _optButtons[i].BackgroundColor = WrongBg;
                _optButtons[i].TextColor = Colors.White;
            }
        }
    }

    void OnQuizSpeak(object? sender, EventArgs e)
    {
        if (_vm.CurrentQuestion != null)
            SpeakAsync(_vm.CurrentQuestion.Word.Word);
    }

    void OnQuizNext(object? sender, EventArgs e)
    {
        _vm.QuizNext();
        // After the last question nothing is loaded, because the results view replaces the
        // question view.
        if (!_vm.QuizFinished) LoadQuizQuestionUI();
    }

    void OnQuizReplay(object? sender, EventArgs e)
    {
        _vm.Replay();
        LoadQuizQuestionUI();
    }

    async void OnBack(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    static async Task SpeakAsync(string text)
    {
        await KidsSafeDesktop.Helpers.Tts.SpeakAsync(text, "en");
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The handler is attached on each appearance and removed on disappearance, so only the
        // visible page reacts to the limit and a popped page is not kept alive by the service
        // event.
        ServiceProvider.Get<Services.IScreenTimeService>().LimitReached += OnLimitReached;
        // A limit already reached while another page was showing raises no new event here, so the
        // current state is checked directly.
        if (ServiceProvider.Get<Services.IScreenTimeService>().IsLockedOut)
            _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<Services.IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

    async Task GoLockoutAsync()
    {
        // The lockout page may already be on top, since both OnAppearing and the LimitReached
        // event can call this; the check avoids pushing a second copy.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
