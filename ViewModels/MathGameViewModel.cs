using System.Collections.ObjectModel;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels
{
    /// <summary>四选一选项（供视图绑定）。</summary>
    public class MathOption : BaseViewModel
    {
        public string Text { get; }
        public bool IsAnswer { get; }
        public MathOption(string text, bool isAnswer) { Text = text; IsAnswer = isAnswer; }
    }

    /// <summary>一道数学选择题：算式 + 正确答案 + 所属运算 + 讲解。选项在出题后生成。</summary>
    public class MathProblem
    {
        public string Expression { get; init; } = string.Empty;
        public int Answer { get; init; }
        public string Category { get; init; } = "算术";
        public string Explain { get; init; } = string.Empty;
    }

    /// <summary>趣味数学选择题。一局先按难度生成全部题目（"先出题再作答"），再逐题作答。</summary>
    public class MathGameViewModel : BaseViewModel
    {
        private readonly Random _rnd = new();
        private readonly List<MathProblem> _deck = new();
        private GameDifficulty _difficulty = GameDifficulty.Medium;
        private int _index, _score;
        private string _questionText = string.Empty, _category = string.Empty, _progressText = string.Empty;
        private string _scoreText = "⭐ 0";
        private string _difficultyLabel = "中等";
        private bool _isCorrect, _isWrong;
        private string _feedbackText = string.Empty, _explainText = string.Empty, _resultText = string.Empty;
        private bool _finished;

        public string DifficultyLabel { get => _difficultyLabel; set => SetProperty(ref _difficultyLabel, value); }
        public string QuestionText { get => _questionText; set => SetProperty(ref _questionText, value); }
        public string Category { get => _category; set => SetProperty(ref _category, value); }
        public string ProgressText { get => _progressText; set => SetProperty(ref _progressText, value); }
        /// <summary>
        /// HasFeedback is computed from IsCorrect and IsWrong, so their setters raise its change
        /// notice too.
        /// </summary>
        public string ScoreText { get => _scoreText; set => SetProperty(ref _scoreText, value); }
        public bool IsCorrect { get => _isCorrect; set { if (SetProperty(ref _isCorrect, value)) OnPropertyChanged(nameof(HasFeedback)); } }
        public bool IsWrong { get => _isWrong; set { if (SetProperty(ref _isWrong, value)) OnPropertyChanged(nameof(HasFeedback)); } }
        public string FeedbackText { get => _feedbackText; set => SetProperty(ref _feedbackText, value); }
        public string ExplainText { get => _explainText; set => SetProperty(ref _explainText, value); }
        public bool HasFeedback => IsCorrect || IsWrong;

        public ObservableCollection<MathOption> Options { get; } = new();

        /// <summary>
        /// NotFinished is derived from _finished, so its change notice is raised here, and only
        /// when the value actually changed.
        /// </summary>
        public bool Finished { get => _finished; set { if (SetProperty(ref _finished, value)) { OnPropertyChanged(nameof(NotFinished)); } } }
        public bool NotFinished => !_finished;
        public string ResultText { get => _resultText; set => SetProperty(ref _resultText, value); }

        public MathGameViewModel() { }

        /// <summary>
        /// Builds the whole deck up front from the current settings, so a difficulty change
        /// mid-game only takes effect on the next Start or Replay.
        /// </summary>
        public void Start()
        {
            _difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
            DifficultyLabel = DifficultyHelper.Label(_difficulty);
            _deck.Clear();
            var total = DifficultyHelper.Rounds(_difficulty);
            for (int i = 0; i < total; i++) _deck.Add(GenerateProblem());
            _index = 0; _score = 0; Finished = false;
            UpdateScore();
            LoadRound();
        }

        /// <summary>
        /// Picks an operator allowed by the difficulty, then operands in ranges tied to it; Easy
        /// never gets × or ÷, and only Hard gets ÷.
        /// </summary>
        private MathProblem GenerateProblem()
        {
            var ops = _difficulty == GameDifficulty.Easy ? new[] { '+', '-' }
                : _difficulty == GameDifficulty.Medium ? new[] { '+', '-', '×' }
                : new[] { '+', '-', '×', '÷' };
            char op = ops[_rnd.Next(ops.Length)];
            int a, b, ans;
            string cat;
            switch (op)
            {
                case '+':
                    { int max = _difficulty == GameDifficulty.Easy ? 10 : _difficulty == GameDifficulty.Medium ? 20 : 50;
                      a = _rnd.Next(1, max + 1); b = _rnd.Next(1, max + 1); ans = a + b; cat = "加法"; break; }
                case '-':
                    { int max = _difficulty == GameDifficulty.Easy ? 10 : _difficulty == GameDifficulty.Medium ? 20 : 50;
                      // b is drawn from 0..a, so subtraction never gives a negative answer; e.g. a
                      // = 7 gives answers 0..7.
                      a = _rnd.Next(1, max + 1); b = _rnd.Next(0, a + 1); ans = a - b; cat = "减法"; break; }
                case '×':
                    { int max = _difficulty == GameDifficulty.Easy ? 5 : 9;
                      a = _rnd.Next(2, max + 1); b = _rnd.Next(2, max + 1); ans = a * b; cat = "乘法"; break; }
                default:
                    {   // 先选出商和除数，保证整除
                      int max = _difficulty == GameDifficulty.Easy ? 5 : 9;
                      // Divisor and quotient are both 2..max and the dividend is their product, so
                      // division is always exact; e.g. b = 4, q = 6 gives 24 ÷ 4 = 6.
                      b = _rnd.Next(2, max + 1);
                      int q = _rnd.Next(2, max + 1);
                      a = b * q;          // 被除数
                      ans = q;            // 商
                      cat = "除法";
                      break; }
            }
            string opStr = op switch { '÷' => "÷", '×' => "×", _ => op.ToString() };
            string explain = op switch
            {
                '÷' => $"{a} ÷ {b} = {ans}，想口诀：{b} 乘 {ans} 等于 {a}。",
                '×' => $"{a} × {b} = {ans}，背乘法口诀就很快啦。",
                _ => $"{a} {opStr} {b} = {ans}。",
            };
            return new MathProblem { Expression = $"{a} {opStr} {b} = ?", Answer = ans, Category = cat, Explain = explain };
        }

        private void LoadRound()
        {
            IsCorrect = false; IsWrong = false;
            FeedbackText = string.Empty; ExplainText = string.Empty;
            var p = _deck[_index];
            QuestionText = p.Expression;
            Category = p.Category;
            ProgressText = $"第 {_index + 1} / {_deck.Count} 题";

            // The answer always comes first in the set, so the correct option is always present
            // and distractors never duplicate it.
            int n = DifficultyHelper.OptionCount(_difficulty);
            var vals = new HashSet<int> { p.Answer };
            int guard = 0;
            // Random distractors are answer ±1..3 and never negative; the guard caps the loop at
            // 100 tries, because with a small answer such as 0 only three valid values (1, 2, 3)
            // exist.
            while (vals.Count < n && guard++ < 100)
            {
                int off = _rnd.Next(1, 4) * (_rnd.Next(0, 2) == 0 ? 1 : -1);
                int v = p.Answer + off;
                if (v >= 0 && v != p.Answer) vals.Add(v);
            }
            // 兜底补足到 n 个选项（+4、+5、+6...）
            int fill = 4;
            // Fallback fills with answer+4, +5, ... which cannot clash with the answer or with the
            // ±1..3 values, so this loop always ends.
            while (vals.Count < n)
            {
                int v = p.Answer + fill;
                if (v != p.Answer) vals.Add(v);
                fill++;
            }
            // Shuffles by ordering on random keys, so the correct option's position varies from
            // round to round.
            var list = vals.OrderBy(_ => _rnd.Next()).Select(v => new MathOption(v.ToString(), v == p.Answer)).ToList();
            Options.Clear();
            foreach (var o in list) Options.Add(o);
            // Speech is started without awaiting it, so loading the round never waits on speech;
            // "=" becomes a spoken "how much" prompt.
            _ = SpeakAsync(p.Expression.Replace("=", "等于多少"));
        }

        /// <summary>
        /// Returns true once the question is answered correctly; further taps after that are
        /// ignored, while wrong taps can repeat with no score penalty.
        /// </summary>
        public bool Submit(MathOption option)
        {
            if (IsCorrect) return true;
            var sound = ServiceProvider.Get<ISoundService>();
            if (option.IsAnswer)
            {
                IsCorrect = true; IsWrong = false;
                FeedbackText = "答对啦！🌟";
                ExplainText = _deck[_index].Explain;
                _score++; UpdateScore();
                sound.PlayCorrect();
                _ = SpeakAsync("真棒");
                return true;
            }
            IsWrong = true; IsCorrect = false;
            FeedbackText = "再想想～";
            ExplainText = _deck[_index].Explain;
            sound.PlayWrong();
            return false;
        }

        /// <summary>
        /// Advancing past the last question records the result once and shows the summary;
        /// otherwise it loads the next round. Next is expected only after Start has built a deck.
        /// </summary>
        public void Next()
        {
            _index++;
            if (_index >= _deck.Count)
            {
                Finished = true;
                var rec = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
                {
                    Game = GameType.Arithmetic, Difficulty = _difficulty,
                    Score = _score, MaxScore = _deck.Count,
                    Date = DateTime.Now, Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
                });
                // rec comes from the leaderboard's Record call and selects the new-record message.
                ResultText = rec ? $"🎉 新纪录！你算对了 {_score} 道题！" : $"你算对了 {_score} 道，一共 {_deck.Count} 道！数学小能手！";
                ServiceProvider.Get<ISoundService>().PlayWin();
            }
            else LoadRound();
        }

        public void Replay() => Start();

        private static Task SpeakAsync(string text) => Helpers.Tts.SpeakAsync(text);
        private void UpdateScore() => ScoreText = $"⭐ {_score}";
    }
}
