namespace KidsSafeDesktop.ViewModels;

using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using System.Collections.ObjectModel;

/// <summary>
/// 考试页的一个选项（选择题 / 判断题）。
/// </summary>
public class ExamOption : BaseViewModel
{
    /// <summary>
    /// For Judge questions the key is "对" or "错" instead of a letter; this key is what gets stored
    /// as the answer.
    /// </summary>
    public string Key { get; init; } = string.Empty;       // "A"/"B"/"C"/"D"
    public string Display { get; init; } = string.Empty;   // "A. 选项文本"

    private bool _isSelected;
    public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
}

/// <summary>
/// Runs one paper: answers live in _answers by question position, and grading happens only on
/// Submit.
/// </summary>
public class ExamViewModel : BaseViewModel
{
    /// <summary>本卷题目（和 QuestionBank.Questions 顺序一致）。</summary>
    private List<ExamQuestion> _questions = new();
    /// <summary>每题的作答（与 _questions 同序）。</summary>
    private string[] _answers = Array.Empty<string>();

    #region 绑定属性

    private string _titleText = string.Empty;
    public string TitleText { get => _titleText; private set => SetProperty(ref _titleText, value); }

    private string _paperInfo = string.Empty;
    public string PaperInfo { get => _paperInfo; private set => SetProperty(ref _paperInfo, value); }

    private string _progressText = string.Empty;
    public string ProgressText { get => _progressText; private set => SetProperty(ref _progressText, value); }

    private string _elapsedText = "⏱ 00:00";
    public string ElapsedText { get => _elapsedText; private set => SetProperty(ref _elapsedText, value); }

    private string _answeredText = string.Empty;
    public string AnsweredText { get => _answeredText; private set => SetProperty(ref _answeredText, value); }

    private string _stem = string.Empty;
    public string Stem { get => _stem; private set => SetProperty(ref _stem, value); }

    private string _kindText = string.Empty;
    public string KindText { get => _kindText; private set => SetProperty(ref _kindText, value); }

    private bool _showOptions;
    /// <summary>是否显示选择/判断题的选项。</summary>
    public bool ShowOptions { get => _showOptions; private set => SetProperty(ref _showOptions, value); }

    public ObservableCollection<ExamOption> Options { get; } = new();

    private bool _showFill;
    public bool ShowFill { get => _showFill; private set => SetProperty(ref _showFill, value); }

    private string _fillInput = string.Empty;
    public string FillInput
    {
        get => _fillInput;
        set
        {
            // Returns early when the value is unchanged, so reloading a question with the same
            // text does not touch the answers.
            if (!SetProperty(ref _fillInput, value)) return;
            // Guards against writes before Start, when _answers is empty.
            if (_index >= 0 && _index < _answers.Length)
            {
                // Writing the field from LoadQuestion also writes back the same stored answer,
                // which is harmless; for option questions that value is the selected key.
                _answers[_index] = value ?? string.Empty;
                UpdateAnswered();
            }
        }
    }

    private string _fillHint = "在这里写答案";
    public string FillHint { get => _fillHint; private set => SetProperty(ref _fillHint, value); }

    private bool _canPrev;
    public bool CanPrev { get => _canPrev; private set => SetProperty(ref _canPrev, value); }

    private string _nextText = "下一题 ➡️";
    public string NextText { get => _nextText; private set => SetProperty(ref _nextText, value); }

    /// <summary>是否最后一题（按钮在最后一题上变成"交卷"提示）。</summary>
    public bool IsLastQuestion => _questions.Count > 0 && _index >= _questions.Count - 1;

    private bool _finished;
    public bool Finished { get => _finished; private set { if (SetProperty(ref _finished, value)) OnPropertyChanged(nameof(NotFinished)); } }
    public bool NotFinished => !_finished;

    private string _scoreText = string.Empty;
    public string ScoreText { get => _scoreText; private set => SetProperty(ref _scoreText, value); }

    private string _accuracyText = string.Empty;
    public string AccuracyText { get => _accuracyText; private set => SetProperty(ref _accuracyText, value); }

    private string _timeText = string.Empty;
    public string TimeText { get => _timeText; private set => SetProperty(ref _timeText, value); }

    private string _resultText = string.Empty;
    public string ResultText { get => _resultText; private set => SetProperty(ref _resultText, value); }

    private string _resultEmoji = "📝";
    public string ResultEmoji { get => _resultEmoji; private set => SetProperty(ref _resultEmoji, value); }

    public ObservableCollection<ExamReviewItem> Review { get; } = new();
    /// <summary>当前试卷引用。</summary>
    public ExamPaper? Paper => _paper;

    #endregion

    #region 状态

    private ExamPaper? _paper;
    private int _index;
    private long _startTicks;
    private int _elapsedSeconds;

    #endregion

    #region 载入

    /// <summary>
    /// 开考：从 QuestionBank 同步取题。
    /// </summary>
    public void Start(ExamPaper paper)
    {
        _paper = paper;
        _questions = QuestionBank.Instance.Questions(paper.Id);
        // A fresh array of nulls, so every slot starts unanswered; null counts as blank in
        // UpdateAnswered and Submit.
        _answers = new string[_questions.Count];
        _index = 0;
        _startTicks = DateTime.Now.Ticks;
        _elapsedSeconds = 0;
        ElapsedText = "⏱ 00:00";
        Review.Clear();
        Finished = false;

        TitleText = paper.Title;
        PaperInfo = $"{paper.SubjectEmoji} {paper.SubjectName} · {paper.Subtitle}";

        // An empty paper goes straight to the finished state, so Tick stops and Submit returns
        // early.
        if (_questions.Count == 0)
        {
            ResultText = "这套卷子暂时打不开，回头再试试吧～";
            ScoreText = string.Empty;
            AccuracyText = string.Empty;
            TimeText = string.Empty;
            Finished = true;
            return;
        }

        LoadQuestion();
    }

    /// <summary>当前题目。</summary>
    private ExamQuestion? Current => _index >= 0 && _index < _questions.Count ? _questions[_index] : null;

    private void LoadQuestion()
    {
        var q = Current;
        if (q == null) return;
        Stem = q.Stem;
        KindText = q.KindEmoji + " " + q.KindName;
        ProgressText = $"第 {_index + 1} / {_questions.Count} 题";

        Options.Clear();
        ShowOptions = q.Kind != ExamQuestionKind.Fill;
        ShowFill = q.Kind == ExamQuestionKind.Fill;

        FillHint = q.Kind == ExamQuestionKind.Fill ? "在这里写答案" : string.Empty;

        if (q.Kind == ExamQuestionKind.Choice)
        {
            // At most four options are shown (A–D); any extra entries in q.Options are dropped.
            for (var i = 0; i < q.Options.Count && i < 4; i++)
            {
                // 0→"A", 1→"B", …; stored answers and DescribeAnswer use the same letter-to-index
                // mapping.
                var key = ((char)('A' + i)).ToString();
                Options.Add(new ExamOption
                {
                    Key = key,
                    Display = key + ". " + q.Options[i],
                    IsSelected = _answers[_index] == key
                });
            }
        }
        else if (q.Kind == ExamQuestionKind.Judge)
        {
            Options.Add(new ExamOption { Key = "对", Display = "✅ 对", IsSelected = _answers[_index] == "对" });
            Options.Add(new ExamOption { Key = "错", Display = "❌ 错", IsSelected = _answers[_index] == "错" });
        }

        // Setting this for option questions too keeps FillInput in step with the stored answer;
        // the fill box is hidden by ShowFill.
        FillInput = _answers[_index] ?? string.Empty;
        CanPrev = _index > 0;
        NextText = _index == _questions.Count - 1 ? "📊 交卷" : "下一题 ➡️";
        OnPropertyChanged(nameof(IsLastQuestion));
        UpdateAnswered();
    }

    #endregion

    #region 交互

    public void SelectOption(ExamOption option)
    {
        // Only one option can be selected at a time; the newly chosen key overwrites any earlier
        // answer.
        foreach (var o in Options) o.IsSelected = false;
        option.IsSelected = true;
        if (_index >= 0 && _index < _answers.Length)
        {
            _answers[_index] = option.Key;
        }
        UpdateAnswered();
    }

    public void CommitFill()
    {
        FillInput = FillInput ?? string.Empty;
    }

    public void Prev()
    {
        if (_index <= 0) return;
        _index--;
        LoadQuestion();
    }

    public void Next()
    {
        // On the last question Next submits instead of moving on, matching the "📊 交卷" button text.
        if (_index >= _questions.Count - 1)
        {
            Submit();
            return;
        }
        _index++;
        LoadQuestion();
    }

    /// <summary>交卷：评分 + 生成批改，画面切到结果区。</summary>
    public void Submit()
    {
        // Submitting twice would rebuild Review and reset the result, so a finished paper is
        // frozen.
        if (Finished) return;
        if (_questions.Count == 0) return;

        var score = 0;
        Review.Clear();

        for (var i = 0; i < _questions.Count; i++)
        {
            var q = _questions[i];
            var user = _answers[i] ?? string.Empty;
            var correct = ExamGrader.IsCorrect(q, user);
            // One raw point per correct question, whatever its kind; this is scaled to 100 below.
            if (correct) score++;

            Review.Add(new ExamReviewItem
            {
                OrdinalText = $"第 {q.Ordinal} 题 · {q.KindName}",
                Stem = q.Stem,
                YourAnswer = DescribeAnswer(q, user),
                CorrectAnswer = DescribeCorrect(q),
                Explain = q.Explain,
                IsCorrect = correct
            });
        }

        var total = _questions.Count;
        // Scaled to 100 and rounded half away from zero: 2 of 3 gives 66.67 → 67, 1 of 8 gives
        // 12.5 → 13.
        var finalScore = (int)Math.Round(100.0 * score / total, MidpointRounding.AwayFromZero);
        var accuracy = (int)Math.Round(100.0 * score / total, MidpointRounding.AwayFromZero);
        // Measured from wall-clock ticks, so it can differ from the Tick-driven on-screen timer if
        // ticks were missed.
        var elapsed = (DateTime.Now.Ticks - _startTicks) / TimeSpan.TicksPerSecond;

        ScoreText = $"{finalScore} 分";
        AccuracyText = $"答对 {score} / {total} 题 · 正确率 {accuracy}%";
        // mm:ss, e.g. 125 seconds → "02:05"; minutes just keep growing past 99.
        TimeText = $"⏱ 用时 {elapsed / 60:D2}:{elapsed % 60:D2}";

        if (finalScore >= 90)
        {
            ResultEmoji = "🏆";
            ResultText = "太厉害了！这份卷子几乎全对，可以去挑战下一套了。";
        }
        else if (finalScore >= 75)
        {
            ResultEmoji = "🌟";
            ResultText = "不错哦！把错题弄懂，下次就能冲 90 分。";
        }
        else if (finalScore >= 60)
        {
            ResultEmoji = "💪";
            ResultText = "及格啦，错题下面的解析要认真看一遍。";
        }
        else
        {
            ResultEmoji = "📚";
            ResultText = "别灰心，先把错题的知识点补上，再来一次会好很多。";
        }

        Finished = true;
    }

    /// <summary>未作答题数。</summary>
    public int UnansweredCount
    {
        // Counts null, empty and whitespace-only answers alike as unanswered.
        get { var c = 0; for (var i = 0; i < _answers.Length; i++) if (string.IsNullOrWhiteSpace(_answers[i])) c++; return c; }
    }

    /// <summary>一秒一帧（页面 Tick 驱动计时）。</summary>
    public void Tick()
    {
        if (Finished) return;
        // Counts calls, not real time; the page is expected to call this once a second.
        _elapsedSeconds++;
        ElapsedText = $"⏱ {_elapsedSeconds / 60:D2}:{_elapsedSeconds % 60:D2}";
    }

    private void UpdateAnswered()
    {
        var done = 0;
        foreach (var a in _answers)
            if (!string.IsNullOrWhiteSpace(a)) done++;
        AnsweredText = $"已答 {done} / {_answers.Length}";
        OnPropertyChanged(nameof(UnansweredCount));
    }

    private static string DescribeAnswer(ExamQuestion q, string user)
    {
        if (string.IsNullOrWhiteSpace(user)) return "（未作答）";
        if (q.Kind == ExamQuestionKind.Choice)
        {
            // Only the first character is used, so "B" maps to index 1; anything out of range is
            // shown as typed.
            var idx = user[0] - 'A';
            return idx >= 0 && idx < q.Options.Count ? user + ". " + q.Options[idx] : user;
        }
        return user;
    }

    private static string DescribeCorrect(ExamQuestion q)
    {
        if (q.Kind == ExamQuestionKind.Choice)
        {
            var correctKey = q.Answer.Trim();
            var idx = correctKey.Length > 0 ? correctKey[0] - 'A' : -1;
            return idx >= 0 && idx < q.Options.Count ? correctKey + ". " + q.Options[idx] : correctKey;
        }
        if (q.Kind == ExamQuestionKind.Fill)
        {
            // A fill answer may list several accepted forms separated by '|'; only the first
            // non-empty one is shown as the correct answer.
            return q.Answer.Split('|', StringSplitOptions.RemoveEmptyEntries)[0];
        }
        return q.Answer;
    }

    #endregion
}
