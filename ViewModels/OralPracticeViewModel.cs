/*
 * Runs an oral arithmetic practice round in which Begin builds the whole deck up front, from the
 * question bank or from OralGenerator depending on the grade. LoadProblem then shows each problem
 * and reads it aloud through BuildSpoken, Submit checks the typed answer, and Next logs an
 * unsolved problem as a mistake before advancing, ending in Finish's summary. _index,
 * _currentLocked and _lastInput are shared across these steps and are reset for every problem. A
 * Start overload must run before Submit or Next, since both index _deck; the parameterless Start
 * reuses whatever grade and topic are already held.
 */
using System.Collections.ObjectModel;
using System.Text;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels
{
    /// <summary>口算题。一局先按难度生成全部题目（「先生成参数→再出题目」），再逐题作答。</summary>
    public class OralPracticeViewModel : BaseViewModel
    {
        /// <summary>
        /// The deck is replaced as a whole on every Begin rather than edited, and _index always
        /// points into the current one.
        /// </summary>
        private List<OralProblem> _deck = new();
        /// <summary>
        /// _score grows by 10 per correct answer while _correct counts correct answers, so a round
        /// of 10 all right gives 100 points and 10 correct.
        /// </summary>
        private int _index, _score, _correct;
        /// <summary>
        /// Set only by a correct answer; it blocks further Submit calls and tells Next not to log
        /// the problem as a mistake.
        /// </summary>
        private bool _currentLocked;
        private MathGrade _grade;
        private OralTopic _topic;
        private string _expression = string.Empty, _category = string.Empty;
        private string _userInput = string.Empty;
        private string _progressText = string.Empty, _scoreText = "⭐ 0";
        private bool _isCorrect, _isWrong;
        private string _feedback = string.Empty, _correctAnswerText = string.Empty;
        /// <summary>
        /// Holds the most recent wrong input for the current problem; it stays empty if the child
        /// never submitted a parsable number.
        /// </summary>
        private string _lastInput = string.Empty;
        private bool _showAnswer;

        // 结算
        private bool _finished;
        private string _resultText = string.Empty;
        private string _accuracyText = string.Empty, _timeText = string.Empty, _totalText = string.Empty;
        /// <summary>
        /// Captured in Begin just before the first problem loads, so Finish measures the whole
        /// round including speech time.
        /// </summary>
        private long _startTicks;

        /// <summary>
        /// Setting Grade through this property does not notify GradeTitle; Begin raises that notice
        /// after each new deck.
        /// </summary>
        public MathGrade Grade { get => _grade; set => SetProperty(ref _grade, value); }
        public string GradeTitle => OralGenerator.GradeTitle(_grade);
        public string Expression { get => _expression; set => SetProperty(ref _expression, value); }
        public string Category { get => _category; set => SetProperty(ref _category, value); }
        public string UserInput { get => _userInput; set => SetProperty(ref _userInput, value); }
        public string ProgressText { get => _progressText; set => SetProperty(ref _progressText, value); }
        public string ScoreText { get => _scoreText; set => SetProperty(ref _scoreText, value); }
        public bool IsCorrect { get => _isCorrect; set { if (SetProperty(ref _isCorrect, value)) OnPropertyChanged(nameof(HasFeedback)); } }
        public bool IsWrong { get => _isWrong; set { if (SetProperty(ref _isWrong, value)) OnPropertyChanged(nameof(HasFeedback)); } }
        public string Feedback { get => _feedback; set => SetProperty(ref _feedback, value); }
        public bool ShowAnswer { get => _showAnswer; set => SetProperty(ref _showAnswer, value); }
        public string CorrectAnswerText { get => _correctAnswerText; set => SetProperty(ref _correctAnswerText, value); }
        public bool HasFeedback => IsCorrect || IsWrong;

        public bool Finished { get => _finished; set { if (SetProperty(ref _finished, value)) OnPropertyChanged(nameof(NotFinished)); } }
        public bool NotFinished => !_finished;
        public string ResultText { get => _resultText; set => SetProperty(ref _resultText, value); }
        public string AccuracyText { get => _accuracyText; set => SetProperty(ref _accuracyText, value); }
        public string TimeText { get => _timeText; set => SetProperty(ref _timeText, value); }
        public string TotalText { get => _totalText; set => SetProperty(ref _totalText, value); }

        public ObservableCollection<WrongRecord> WrongRecords { get; } = new();

        public OralPracticeViewModel() { }

        /// <summary>按所选难度与题型开始一局。</summary>
        public void Start(MathGrade grade, OralTopic topic)
        {
            // The fields are set directly, so no change notice fires for Grade here; Begin covers
            // GradeTitle.
            _grade = grade;
            _topic = topic;
            Begin();
        }

        /// <summary>重玩一局：沿用当前难度与题型重新出题。</summary>
        public void Start() => Begin();

        private void Begin()
        {
            WrongRecords.Clear();
            // Round length comes from the global difficulty setting, while grade and topic decide
            // only what the problems are.
            int total = DifficultyHelper.Rounds(ServiceProvider.Get<ISettingsService>().Current.Difficulty);
            // Grades with value 4 or more draw from the question bank at level grade+1; lower
            // grades are generated in code.
            if ((int)_grade >= 4)
                _deck = QuestionBank.Instance.PickMath((int)_grade + 1, _topic, total);   // 走题库
            else
                _deck = OralGenerator.Generate(_grade, _topic, total);                     // 程序化生成
            // An empty deck falls back to generated Grade4 questions so that indexing
            // _deck[_index] has items.
            if (_deck.Count == 0) _deck = OralGenerator.Generate(MathGrade.Grade4, _topic, total);
            // Counters reset before the first problem so a replay never carries over points from
            // the previous round.
            _index = 0; _score = 0; _correct = 0;
            OnPropertyChanged(nameof(GradeTitle));
            Finished = false;
            UpdateScore();
            _startTicks = DateTime.Now.Ticks;
            LoadProblem();
        }

        private void LoadProblem()
        {
            IsCorrect = false; IsWrong = false;
            // Hiding the answer again stops the previous problem's correct answer from showing on
            // the new one.
            Feedback = string.Empty; ShowAnswer = false; CorrectAnswerText = string.Empty;
            _currentLocked = false;
            // Both inputs are cleared so a stale wrong answer cannot be logged against the next
            // problem.
            UserInput = string.Empty; _lastInput = string.Empty;
            var p = _deck[_index];
            Expression = p.Expression;
            Category = p.Category;
            // e.g. the first of ten problems shows "第 1 / 10 题" followed by the problem's
            // category.
            ProgressText = $"第 {_index + 1} / {_deck.Count} 题 · {p.Category}";
            // Speech is started without awaiting it; e.g. "2 - 3" is read as "二 减 三".
            _ = SpeakAsync(BuildSpoken(p.Expression));   // 自动朗读：2 - 3 → 二 减 三
        }

        /// <summary>把算式里的数字和算术符号一起读出来。</summary>
        private static string BuildSpoken(string expr)
        {
            // 该字符是否是一个操作数的结尾（数字 / 右括号 / 上标 / 度 / 字母 / π）
            bool EndsOperand(char ch) =>
                char.IsDigit(ch) || ch == ')' || ch == '²' || ch == '³' || ch == '°'
                || (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || ch == 'π';

            // A null or blank expression still gives the speech engine a generic prompt to read.
            if (string.IsNullOrWhiteSpace(expr)) return "算一算";

            var sb = new System.Text.StringBuilder();
            // sb is the spoken output; num buffers the current run of digits and dots until it is
            // flushed.
            var num = new System.Text.StringBuilder();

            void FlushNum()
            {
                // Does nothing when no digits are pending, so it can be called before every
                // non-numeric character.
                if (num.Length == 0) return;
                string ns = num.ToString();
                int dot = ns.IndexOf('.');
                if (dot < 0)
                {
                    // 整数
                    if (int.TryParse(ns, out var iv)) sb.Append(ChineseNumber.ToChinese(iv));
                    else sb.Append(ns); // 万一解析失败也不丢内容
                }
                else
                {
                    // 小数：整数部分按中文读，小数部分逐位读
                    if (int.TryParse(ns.Substring(0, dot), out var iv2)) sb.Append(ChineseNumber.ToChinese(iv2));
                    // For input like ".5" the empty integer part fails to parse, so nothing
                    // precedes 点 and only the digits after it are read.
                    sb.Append('点');
                    string frac = ns.Substring(dot + 1);
                    // Each decimal digit is read on its own; e.g. 3.14 becomes 三点一四.
                    foreach (char fc in frac) sb.Append(ChineseNumber.ToChinese(fc - '0'));
                }
                // Clearing here lets the next digit run start a fresh number.
                num.Clear();
            }

            // 负号的语义由它前面的字符决定（一元负号 vs 二元减号）
            char prev = ' ';

            foreach (char c in expr)
            {
                // Digits and dots accumulate into one number token that is flushed at the next
                // non-numeric character and at the end.
                if (char.IsDigit(c) || c == '.') { num.Append(c); prev = c; continue; }
                // Flushing first keeps the spoken order, so the number is read before the operator
                // word that follows it.
                FlushNum();
                switch (c)
                {
                    // Separators become spaces, which the final regex collapses into one.
                    case ' ' or '、' or '，':
                        sb.Append(' '); break;
                    case '+': sb.Append(" 加 "); break;
                    case '-':
                        // 负号 vs 减号：前面是操作数结尾就是减号，否则是一元负号
                        sb.Append(EndsOperand(prev) ? " 减 " : "负"); break;
                    // Both the middle dot and × are read as multiplication.
                    case '·' or '×': sb.Append(" 乘 "); break;
                    case '/' or '÷': sb.Append(" 除以 "); break;
                    case '=': sb.Append(" 等于 "); break;
                    case '?': sb.Append(" 多少 "); break;
                    // Opening and closing brackets are read with the same word; the closing one
                    // adds a space to separate what follows.
                    case '(': sb.Append("括号"); break;
                    case ')': sb.Append("括号 "); break;
                    case '²': sb.Append("的平方 "); break;
                    case '³': sb.Append("的立方 "); break;
                    case '√': sb.Append("根号 "); break;
                    case '∛': sb.Append("三次根号 "); break;
                    case '°': sb.Append("度 "); break;
                    // The bar is read the same way on both sides of an absolute value.
                    case '|': sb.Append("绝对值 "); break;
                    case ':': sb.Append("比"); break;
                    case '≤': sb.Append("小于等于"); break;
                    case '≥': sb.Append("大于等于"); break;
                    case '<': sb.Append("小于"); break;
                    case '>': sb.Append("大于"); break;
                    // Unmapped characters such as letters or π are passed through unchanged.
                    default: sb.Append(c); break;
                }
                // Spaces are skipped, so a minus after a number (digits set prev above) is still
                // read as subtraction.
                if (c != ' ') prev = c;
            }
            // Flushes a number that ends the expression, such as the 4 in "3 + 4", which no later
            // character would flush.
            FlushNum();

            // 收尾：把连续空白折成单个空格
            string spoken = System.Text.RegularExpressions.Regex.Replace(sb.ToString(), @"\s+", " ").Trim();
            // If only whitespace was produced, the generic prompt is returned instead of an empty
            // string.
            return string.IsNullOrEmpty(spoken) ? "算一算" : spoken;
        }

        /// <summary>
        /// Each correct answer is scored once; a wrong answer can be followed by further attempts
        /// on the same problem.
        /// </summary>
        public void Submit()
        {
            // Ignored once the current problem is solved or the round is over.
            if (_currentLocked || Finished) return;
            // Normalises the Unicode minus and the Chinese full stop so that invariant-culture
            // parsing accepts them.
            string raw = (UserInput ?? string.Empty).Trim().Replace('−', '-').Replace("。", ".");
            // Unparsable input only shows a hint and clears both flags, so it neither counts as
            // wrong nor updates _lastInput; NumberStyles.Float accepts a sign, decimal point and
            // exponent but no thousands separators.
            if (string.IsNullOrEmpty(raw) || !double.TryParse(raw, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v))
            {
                Feedback = "先写一个数字吧～"; IsWrong = false; IsCorrect = false; return;
            }
            var prob = _deck[_index];
            // Tolerance-based equality allows decimal answers.
            if (Math.Abs(v - prob.Answer) < 1e-4)
            {
                // Each correct answer is worth 10 points.
                _correct++; _score += 10;
                IsCorrect = true; IsWrong = false;
                Feedback = "答对啦！🌟";
                // Locking stops scoring the same question twice; a wrong answer does not lock, so
                // the child can retry.
                _currentLocked = true;
                UpdateScore();
                ServiceProvider.Get<ISoundService>().PlayCorrect();
                _ = SpeakAsync("真棒");
            }
            else
            {
                // The lock stays off, so the child can try again after seeing the answer; each new
                // wrong input replaces _lastInput.
                IsWrong = true; IsCorrect = false;
                Feedback = "再想想～ 正确答案在下面哦";
                ShowAnswer = true;
                CorrectAnswerText = "正确答案：" + prob.AnswerText;
                _lastInput = raw;
                ServiceProvider.Get<ISoundService>().PlayWrong();
                _ = SpeakAsync("不对哦");
            }
        }

        public void Next()
        {
            // Calling Next after the summary is shown has no effect.
            if (Finished) return;
            // Any question not answered correctly before moving on goes into the mistake list,
            // showing the last wrong input if there was one.
            if (!_currentLocked)
            {
                // 未答出：记入错题集
                var p = _deck[_index];
                // At most one record is added per problem, at the moment the child leaves it.
                WrongRecords.Add(new WrongRecord
                {
                    Expression = p.Expression,
                    CorrectText = p.AnswerText,
                    YourText = string.IsNullOrEmpty(_lastInput) ? "（未作答）" : _lastInput
                });
            }
            _index++;
            // Moving past the last problem ends the round instead of loading another one.
            if (_index >= _deck.Count) Finish();
            else LoadProblem();
        }

        private void Finish()
        {
            Finished = true;
            // Accuracy and totals use the deck's actual size, which can differ from the requested
            // round count if the bank or generator returned fewer problems.
            int total = _deck.Count;
            // Truncates the percentage; e.g. 7 of 9 correct gives 77%.
            int acc = total == 0 ? 0 : (int)(100.0 * _correct / total);
            // Elapsed time uses wall-clock ticks, so changing the system clock can skew it.
            long sec = (DateTime.Now.Ticks - _startTicks) / TimeSpan.TicksPerSecond;
            // Summary texts are set together so the result view shows a consistent set of values.
            TotalText = $"共 {total} 题，答对 {_correct} 题";
            AccuracyText = $"正确率 {acc}%";
            ScoreText = $"⭐ {_score}";
            TimeText = $"⏱ 用时 {sec} 秒";
            var sound = ServiceProvider.Get<ISoundService>();
            // 10 of 10 takes the first branch, 8 of 10 gives 80% and the second branch, and 7 of 9
            // gives 77% and the encouragement branch with the correct-answer sound.
            if (_correct == total) { ResultText = "🎉 全对啦！你是口算小状元！"; sound.PlayWin(); }
            else if (acc >= 80) { ResultText = "🌟 很棒！再练练就能全对！"; sound.PlayWin(); }
            else { ResultText = "💪 不错哦，多练习会更厉害！"; sound.PlayCorrect(); }
        }

        /// <summary>
        /// Replays with the same grade and topic; the deck size follows the current difficulty
        /// setting.
        /// </summary>
        public void Replay() => Start();

        /// <summary>再听一遍当前题。</summary>
        public void SpeakCurrent() => _ = SpeakAsync(BuildSpoken(_expression));

        /// <summary>做完一局后直接换题型：按新题型重出一局。</summary>
        public void SetTopic(OralTopic topic) { _topic = topic; Start(); }

        /// <summary>
        /// Passes "zh" so the expressions are spoken with the Chinese voice.
        /// </summary>
        private static Task SpeakAsync(string text) => Helpers.Tts.SpeakAsync(text, "zh");
        /// <summary>
        /// Only the score text is refreshed here; Finish writes the same format directly.
        /// </summary>
        private void UpdateScore() => ScoreText = $"⭐ {_score}";
    }
}
