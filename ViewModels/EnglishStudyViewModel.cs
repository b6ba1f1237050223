namespace KidsSafeDesktop.ViewModels;

using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using System.Collections.ObjectModel;

/// <summary>
/// 英语学习页（单条题库 + 侧栏切换：记单词 / 测一测）。
/// 口语发音：平台 TTS 朗读当前单词。
/// </summary>
public class EnglishStudyViewModel : BaseViewModel
{
    /// <summary>
    /// Fixed for the lifetime of the view model; every word list and quiz below is built from this
    /// grade.
    /// </summary>
    private readonly EnglishGrade _grade;

    /// <summary>年级标题（一年级 / 初一…）。</summary>
    public string GradeTitle { get; }

    #region 侧栏模式

    private bool _isQuiz;
    /// <summary>是否处于"测一测"模式；否为"记单词"。</summary>
    public bool IsQuiz
    {
        get => _isQuiz;
        // IsLearn is computed from _isQuiz, so it only refreshes when this setter raises it
        // explicitly.
        set { if (SetProperty(ref _isQuiz, value)) OnPropertyChanged(nameof(IsLearn)); }
    }

    public bool IsLearn => !_isQuiz;

    #endregion

    #region 记单词部分

    /// <summary>分类名（第一项 "全部"），供分类选择。</summary>
    public ObservableCollection<string> CategoryNames { get; } = new();

    /// <summary>分类列表（每项带该类单词），供分类展示。</summary>
    public ObservableCollection<EnglishCategory> Categories { get; }

    private string _selectedCategory = "全部";
    /// <summary>当前选中的分类。</summary>
    public string SelectedCategory
    {
        get => _selectedCategory;
        // Changing the category reloads the word list and resets to the first word; setting the
        // same value again does nothing because SetProperty reports no change.
        set { if (SetProperty(ref _selectedCategory, value)) ApplyCategory(value); }
    }

    /// <summary>当前分类下全部单词（上下张浏览）。</summary>
    public ObservableCollection<EnglishWord> LearnWords { get; } = new();

    private int _learnIndex;
    private EnglishWord? _learnWord;
    /// <summary>当前学习的单词（含中文释义、音标、例句）。</summary>
    public EnglishWord? LearnWord { get => _learnWord; private set => SetProperty(ref _learnWord, value); }

    private bool _showMeaning;
    /// <summary>是否已显示中文释义（点击查看/隐藏）。</summary>
    public bool ShowMeaning
    {
        get => _showMeaning;
        set => SetProperty(ref _showMeaning, value);
    }

    /// <summary>"第 N / M 个"（绑定状态栏）。</summary>
    public string LearnProgress => LearnWords.Count == 0 ? "暂无单词" : $"第 {_learnIndex + 1} / {LearnWords.Count} 个";

    /// <summary>是否可上一题（绑定按钮 IsEnabled）。</summary>
    public bool LearnHasPrev => _learnIndex > 0;
    /// <summary>是否可下一题（绑定按钮 IsEnabled）。</summary>
    public bool LearnHasNext => _learnIndex < LearnWords.Count - 1;

    /// <summary>按分类载入单词（"全部"=该年级全部词）。</summary>
    private void ApplyCategory(string? category)
    {
        LearnWords.Clear();
        // An unknown category name falls back to the whole grade's word list rather than leaving
        // the page empty.
        var list = category == "全部"
            ? EnglishData.Words(_grade)
            : EnglishData.Categories(_grade).FirstOrDefault(c => c.Name == category)?.Words
              ?? EnglishData.Words(_grade);
        foreach (var w in list) LearnWords.Add(w);
        // The index always restarts at 0 so it can never point past the end of the new, possibly
        // shorter list.
        _learnIndex = 0;
        ShowMeaning = false;
        LoadLearnWord();
    }

    private void LoadLearnWord()
    {
        // An empty list yields a null word; LearnProgress then shows "暂无单词" and both navigation
        // flags are false.
        LearnWord = LearnWords.Count == 0 ? null : LearnWords[_learnIndex];
        ShowMeaning = false;
        // These three are computed properties with no backing field, so they must be raised by
        // hand after every index change.
        OnPropertyChanged(nameof(LearnProgress));
        OnPropertyChanged(nameof(LearnHasPrev));
        OnPropertyChanged(nameof(LearnHasNext));
    }

    /// <summary>上一个单词。</summary>
    public void LearnPrev()
    {
        // Bounds are checked here as well as in LearnHasPrev, so a stray call at the first word is
        // a no-op.
        if (_learnIndex > 0) { _learnIndex--; LoadLearnWord(); }
    }

    /// <summary>下一个单词。</summary>
    public void LearnNext()
    {
        if (_learnIndex < LearnWords.Count - 1) { _learnIndex++; LoadLearnWord(); }
    }

    /// <summary>切换显示/隐藏中文释义（点击）。</summary>
    public void ToggleMeaning() => ShowMeaning = !ShowMeaning;

    /// <summary>朗读当前单词（TTS：SpeakAsync 走 en 语言）。</summary>
    public void SpeakCurrent()
    {
        // Fire-and-forget: the task is discarded, so the UI does not wait for speech to finish.
        if (LearnWord != null) _ = SpeakAsync(LearnWord.Word);
    }

    #endregion

    #region 测一测部分

    /// <summary>当前测试题。</summary>
    public EnglishQuizQuestion? CurrentQuestion { get => _current; private set => SetProperty(ref _current, value); }
    private EnglishQuizQuestion? _current;

    /// <summary>测一测题目列表。</summary>
    public ObservableCollection<EnglishQuizQuestion> QuizQuestions { get; } = new();

    private int _quizIndex;
    private int _quizScore;
    /// <summary>"⭐ 当前分数"（绑定状态栏）。</summary>
    public string QuizScoreText
    {
        get => $"⭐ {_quizScore}";
        // The setter ignores its value and only raises a change; the text is always rebuilt from
        // _quizScore.
        private set => OnPropertyChanged(nameof(QuizScoreText));
    }

    private string _quizProgress = string.Empty;
    /// <summary>"第 N / M 题"（绑定状态栏）。</summary>
    public string QuizProgress { get => _quizProgress; private set => SetProperty(ref _quizProgress, value); }

    private bool _quizCorrect;
    /// <summary>本题是否已答对（最近一次判定，控制反馈区）。</summary>
    public bool QuizCorrect { get => _quizCorrect; set { if (SetProperty(ref _quizCorrect, value)) OnPropertyChanged(nameof(HasQuizFeedback)); } }

    private bool _quizWrong;
    /// <summary>本题是否已答错（控制反馈区）。</summary>
    public bool QuizWrong { get => _quizWrong; set { if (SetProperty(ref _quizWrong, value)) OnPropertyChanged(nameof(HasQuizFeedback)); } }

    private string _quizFeedback = string.Empty;
    /// <summary>反馈文案（"答对啦！🌟" / "再看看～" / 空）。</summary>
    public string QuizFeedback { get => _quizFeedback; set => SetProperty(ref _quizFeedback, value); }

    /// <summary>是否显示反馈区（已判定才显示）。</summary>
    public bool HasQuizFeedback => QuizCorrect || QuizWrong;

    private bool _quizFinished;
    public bool QuizFinished { get => _quizFinished; set { if (SetProperty(ref _quizFinished, value)) OnPropertyChanged(nameof(QuizNotFinished)); } }
    public bool QuizNotFinished => !_quizFinished;

    private int _quizCorrectCount;
    private long _quizStartTicks;

    private string _quizResult = string.Empty;
    public string QuizResultText { get => _quizResult; private set => SetProperty(ref _quizResult, value); }
    private string _quizAccuracy = string.Empty;
    public string QuizAccuracyText { get => _quizAccuracy; private set => SetProperty(ref _quizAccuracy, value); }
    private string _quizTime = string.Empty;
    public string QuizTimeText { get => _quizTime; private set => SetProperty(ref _quizTime, value); }
    private string _quizTotal = string.Empty;
    public string QuizTotalText { get => _quizTotal; private set => SetProperty(ref _quizTotal, value); }

    /// <summary>错题列表（答错/跳过的题，结算卡片"错题回看"用）。</summary>
    public ObservableCollection<WrongRecord> QuizWrongRecords { get; } = new();

    /// <summary>生成本次测试题并开始。</summary>
    public void StartQuiz()
    {
        // The question count comes from the current difficulty setting, read fresh on every start.
        var rounds = DifficultyHelper.Rounds(ServiceProvider.Get<ISettingsService>().Current.Difficulty);
        var questions = EnglishData.BuildQuiz(_grade, rounds);
        // With no questions the previous quiz state is left untouched and only the feedback text
        // changes; QuizQuestions stays empty, so SwitchToQuiz will try again next time.
        if (questions.Count == 0)
        {
            QuizFeedback = "词库还在准备，稍后再试一次吧～";
            return;
        }
        QuizQuestions.Clear();
        foreach (var q in questions) QuizQuestions.Add(q);
        _quizIndex = 0;
        _quizScore = 0;
        _quizCorrectCount = 0;
        QuizWrongRecords.Clear();
        QuizFinished = false;
        QuizCorrect = false;
        QuizWrong = false;
        QuizFeedback = string.Empty;
        QuizScoreText = $"⭐ {_quizScore}";
        // Wall-clock ticks; FinishQuiz subtracts this to get whole elapsed seconds, truncated.
        _quizStartTicks = DateTime.Now.Ticks;
        LoadQuizQuestion();
    }

    private void LoadQuizQuestion()
    {
        QuizCorrect = false;
        QuizWrong = false;
        QuizFeedback = string.Empty;
        // Callers guarantee _quizIndex is in range: StartQuiz only gets here with at least one
        // question, and QuizNext checks the end first.
        CurrentQuestion = QuizQuestions[_quizIndex];
        QuizProgress = $"第 {_quizIndex + 1} / {QuizQuestions.Count} 题";
    }

    /// <summary>选择选项（idx 0-3 对应 A-D；乱序后存储的 idx）。</summary>
    public void ChooseOption(int idx)
    {
        var q = CurrentQuestion;
        // Each question can be answered once; later taps are ignored, so score and count cannot be
        // bumped twice.
        if (q == null || q.Answered) return;
        q.Chosen = idx;
        q.Answered = true;
        if (idx == q.CorrectIndex)
        {
            _quizCorrectCount++;
            // 10 points per correct answer, so a 10-question round scores at most 100.
            _quizScore += 10;
            QuizCorrect = true;
            QuizWrong = false;
            QuizFeedback = "答对啦！🌟";
            QuizScoreText = $"⭐ {_quizScore}";
            ServiceProvider.Get<ISoundService>().PlayCorrect();
            _ = SpeakAsync("Good job");
        }
        else
        {
            QuizWrong = true;
            QuizCorrect = false;
            QuizFeedback = "再看看～ 正确答案在下面哦";
            ServiceProvider.Get<ISoundService>().PlayWrong();
            _ = SpeakAsync("Try again");
        }
    }

    /// <summary>下一题（最后一题之后出结算卡片）。</summary>
    public void QuizNext()
    {
        // 未答或答错都记入错题
        var cur = CurrentQuestion;
        // Unanswered questions (skipped with Next) are recorded as wrong too; Chosen is expected
        // to stay out of range until answered, which shows "（未作答）".
        if (cur != null && (!cur.Answered || (cur.Answered && cur.Chosen != cur.CorrectIndex)))
            QuizWrongRecords.Add(new WrongRecord
            {
                Expression = $"{cur.Word.Emoji} {cur.Word.Word}",
                CorrectText = cur.Word.Meaning,
                YourText = cur.Chosen >= 0 && cur.Chosen < cur.Options.Count ? cur.Options[cur.Chosen] : "（未作答）"
            });
        // The index is advanced before the end check, so after the last question it equals Count
        // and FinishQuiz runs instead of loading.
        _quizIndex++;
        if (_quizIndex >= QuizQuestions.Count)
        {
            FinishQuiz();
            return;
        }
        LoadQuizQuestion();
    }

    private void FinishQuiz()
    {
        QuizFinished = true;
        var total = QuizQuestions.Count;
        // Truncated, not rounded: 7 of 9 correct gives 77, not 78.
        var accuracy = total == 0 ? 0 : (int)(100.0 * _quizCorrectCount / total);
        var seconds = (DateTime.Now.Ticks - _quizStartTicks) / TimeSpan.TicksPerSecond;
        QuizTotalText = $"共 {total} 题，答对 {_quizCorrectCount} 题";
        QuizAccuracyText = $"正确率 {accuracy}%";
        QuizScoreText = $"⭐ {_quizScore}";
        QuizTimeText = $"⏱ 用时 {seconds} 秒";
        var sound = ServiceProvider.Get<ISoundService>();
        // A perfect round is tested on the count first, so it gets the top message even if
        // truncation ever gave under 100.
        if (_quizCorrectCount == total)
        {
            QuizResultText = "🎉 全对啦！你是英语小能手！";
            sound.PlayWin();
        }
        else if (accuracy >= 80)
        {
            QuizResultText = "🌟 很棒！再多练练就全对！";
            sound.PlayWin();
        }
        else
        {
            QuizResultText = "💪 不错哦，多听多读会更厉害！";
            sound.PlayCorrect();
        }
    }

    /// <summary>再来一局。</summary>
    public void Replay() => StartQuiz();

    /// <summary>切换到"测一测"模式（侧栏点击）。</summary>
    public void SwitchToQuiz()
    {
        IsQuiz = true;
        // Only the first switch starts a quiz; coming back later resumes the quiz in progress.
        if (QuizQuestions.Count == 0) StartQuiz();
    }

    /// <summary>切换到"记单词"模式（侧栏点击）。</summary>
    public void SwitchToLearn()
    {
        IsQuiz = false;
    }

    #endregion

    /// <summary>TTS 朗读（走 en 语言）。</summary>
    private static async Task SpeakAsync(string text)
    {
        await Tts.SpeakAsync(text, "en");
    }

    public EnglishStudyViewModel(EnglishGrade grade)
    {
        _grade = grade;
        GradeTitle = EnglishData.GradeTitle(grade);

        var cats = EnglishData.Categories(grade);
        Categories = new ObservableCollection<EnglishCategory>(cats);
        CategoryNames.Add("全部");
        foreach (var c in cats) CategoryNames.Add(c.Name);

        // The backing field already holds "全部", so this setter does not fire; the explicit
        // ApplyCategory call below is what loads the first list.
        SelectedCategory = "全部";
        ApplyCategory("全部");
    }
}

public class EnglishGradeCard
{
    public EnglishGrade Grade { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Emoji { get; init; } = "🔤";
    public string Desc { get; init; } = string.Empty;
    public string Color { get; init; } = "#7E57C2";
}

/// <summary>
/// 英语世界页（9 格年级网格）。
/// </summary>
public class EnglishWorldViewModel : BaseViewModel
{
    /// <summary>
    /// One card per grade, Grade1 to Grade9, in display order for the grid.
    /// </summary>
    public ObservableCollection<EnglishGradeCard> Grades { get; } = new()
    {
        new EnglishGradeCard { Grade = EnglishGrade.Grade1, Title = "一年级", Emoji = "🍎", Desc = "字母启蒙 · 动物水果 · 颜色数字", Color = "#EF5350" },
        new EnglishGradeCard { Grade = EnglishGrade.Grade2, Title = "二年级", Emoji = "🐼", Desc = "食物衣物 · 学校用品 · 身体部位", Color = "#26A69A" },
        new EnglishGradeCard { Grade = EnglishGrade.Grade3, Title = "三年级", Emoji = "🌞", Desc = "天气动作 · 形容词 · 常见职业", Color = "#FFA726" },
        new EnglishGradeCard { Grade = EnglishGrade.Grade4, Title = "四年级", Emoji = "🏠", Desc = "家居学科 · 衣物描述 · 丰富词汇", Color = "#5C6BC0" },
        new EnglishGradeCard { Grade = EnglishGrade.Grade5, Title = "五年级", Emoji = "🚌", Desc = "交通地点 · 日常动作 · 频率时间", Color = "#FFA726" },
        new EnglishGradeCard { Grade = EnglishGrade.Grade6, Title = "六年级", Emoji = "✈️", Desc = "比较级 · 旅行自然 · 过去式", Color = "#EC407A" },
        new EnglishGradeCard { Grade = EnglishGrade.Grade7, Title = "初一", Emoji = "🎒", Desc = "校园生活 · 时间表达 · 情绪动作", Color = "#7E57C2" },
        new EnglishGradeCard { Grade = EnglishGrade.Grade8, Title = "初二", Emoji = "🔭", Desc = "健康建议 · 环境科技 · 连接副词", Color = "#42A5F5" },
        new EnglishGradeCard { Grade = EnglishGrade.Grade9, Title = "初三", Emoji = "🎓", Desc = "中考高频抽象词 · 动词 · 固定短语", Color = "#26A69A" },
    };
}
