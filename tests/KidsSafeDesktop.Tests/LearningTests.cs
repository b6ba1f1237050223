/*
 * Runs the learning pages end to end through AppSession, then checks the exam grader, the
 * oral-problem generator and the question bank directly. Open starts from Home and resets the
 * QuestionBank singleton, so the bank reopens on the session's new data folder. CheckIn checks the
 * shared "学完了" step: it records a learn entry in StarCenter and then returns to the same page.
 * Spoken captures Console output to see what speech printed, and Line pulls one captured group out
 * of the screen dump. The rule tests call static APIs; the bank test also edits questbank.db and a
 * seed script to see when the bank reseeds.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace KidsSafeDesktop.Tests;

/// <summary>学习天地, English, rhymes, poems, safety, body, eye exercises, the web labs; the grader, generator and question bank.</summary>
public class LearningTests
{
    /// <summary>
    /// QuestionBank is a process-wide singleton that opens questbank.db once; each session has a
    /// new data folder, so its ready flag and caches are cleared for the next EnsureReady.
    /// </summary>
    private static void ReopenBank()
    {
        var bank = QuestionBank.Instance;
        // Resets both flags and drops the cached word list and word cache, so the next use reloads
        // everything. A renamed private field makes GetField return null and fail here.
        foreach (var f in new[] { "_ready", "_broken" }) Field(f).SetValue(bank, false);
        Field("_allWords").SetValue(bank, null);
        ((System.Collections.IDictionary)Field("_wordCache").GetValue(bank)!).Clear();
        static FieldInfo Field(string name) => typeof(QuestionBank).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!;
    }

    /// <summary>Home → a tile → its page, with the question bank opened afresh on this session's data folder.</summary>
    private static AppSession Open(string tile, string page)
    {
        var s = AppSession.AtHome();
        // The bank is reset after the session exists, so its next opening uses this session's data
        // folder.
        ReopenBank();
        s.Do(tile);
        s.Expect(page);
        return s;
    }

    /// <summary>"学完了" on the current page → EncouragePage with the subject, then back.</summary>
    private static void CheckIn(AppSession s, string subject)
    {
        // The page's type name is remembered so the test can assert a return to it after closing
        // EncouragePage.
        var page = s.Driver.CurrentPage!.GetType().Name;
        s.Do("🌟 学完了");
        s.Expect("EncouragePage");
        Assert.Contains(subject, s.Screen);
        // The newest StarCenter record must be of kind "learn" and carry the subject as its title.
        Assert.Equal(("learn", subject), (StarCenter.Recent(1)[0].Kind, StarCenter.Recent(1)[0].Title));
        s.Do("✕");
        s.Expect(page);
        Assert.Contains("已打卡", s.Screen);
    }

    /// <summary>What the program said aloud while running the action.</summary>
    private static string Spoken(AppSession s, Action act)
    {
        var was = Console.Out;
        var said = new StringWriter();
        // A synchronized writer serializes writes that come from other threads.
        Console.SetOut(TextWriter.Synchronized(said));
        // After the action, the test waits until the driver is idle and 200 ms more for late
        // speech. The original writer is restored in finally even if the action throws.
        try { act(); s.Driver.WaitIdle(); Thread.Sleep(200); }
        finally { Console.SetOut(was); }
        return said.ToString();
    }

    /// <summary>
    /// Returns group 1 of the first multiline match, or an empty string when nothing matches.
    /// </summary>
    private static string Line(AppSession s, string pattern) => Regex.Match(s.Screen, pattern, RegexOptions.Multiline).Groups[1].Value;

    // ---------------------------------------------------------------- jobs

    [Fact]
    public void OralPracticeMarksAWrongAnswerScoresARightOneAndChecksIn()
    {
        using var s = Open("学习天地", "LearnWorldPage");
        s.Do("一年级");
        s.Expect("OralPracticePage");
        s.Do("减法");
        var m = Regex.Match(s.Screen, @"(\d+) - (\d+) = \?");
        // The answer is computed from the operands on screen. For example, "7 - 3 = ?" gives 4.
        var answer = int.Parse(m.Groups[1].Value) - int.Parse(m.Groups[2].Value);
        Assert.Contains(" 减 ", Spoken(s, () => s.Do("读题")));
        // answer + 1 is always wrong. The page must say so and show the correct answer.
        s.Do(s.Find("(entry)") + " = " + (answer + 1));
        Assert.Contains("再想想～", s.Screen);
        Assert.Contains("正确答案：" + answer, s.Screen);
        s.Do(s.Find("(entry)") + " = " + answer);
        // ± flips the sign of the entry (here to "-answer"); a second ± restores it before 确定.
        s.Do("±");
        Assert.Contains($"\"-{answer}\"", s.Screen);
        s.Do("±");
        s.Do("确定");
        Assert.Contains("答对啦！🌟", s.Screen);
        // One right answer is worth ⭐ 10. 下一题 then moves to question 2 of 8.
        Assert.Contains("⭐ 10", s.Screen);
        s.Do("下一题");
        Assert.Contains("第 2 / 8 题", s.Screen);
        CheckIn(s, "口才练习");
    }

    [Fact]
    public void ExamPaperIsAnsweredMovedThroughSubmittedAndGraded()
    {
        using var s = Open("学习天地", "LearnWorldPage");
        s.Do("模拟考试");
        s.Do("一年级");
        s.Expect("ExamPaperListPage");
        s.Do("一年级数学");
        s.Expect("ExamPage");
        // The exam clock must reach 00:01 before any answers are entered.
        Assert.True(s.Driver.WaitUntil(() => s.Screen.Contains("⏱ 00:01")), "the exam clock does not run");
        s.Do(s.Find("(entry)") + " = １５");           // right, full-width
        s.Do("下一题");
        s.Do(s.Find("(entry)") + " = 8");             // wrong
        s.Do("下一题");
        s.Do("B. 21");                                 // right
        s.Do("上一题");
        Assert.Contains("\"8\"", s.Screen);
        s.Do("下一题");
        // Three questions count as answered, including the wrong one.
        Assert.Contains("已答 3 / 6", s.Screen);
        while (!s.Screen.Contains("📊 交卷")) s.Do("下一题");
        s.Driver.QueueAnswer("交卷");
        s.Do("📊 交卷");
        // 2 right out of 6 is 2/6 × 100 = 33.3, shown as 33 分. Unanswered questions show "（未作答）".
        Assert.Contains("33 分", s.Screen);
        Assert.Contains("答对 2 / 6 题", s.Screen);
        Assert.Contains("你的答案：（未作答）", s.Screen);
    }

    [Fact]
    public void EnglishStudyLearnsWordsAndQuizzesThem()
    {
        using var s = Open("英语学习", "EnglishWorldPage");
        s.Do("一年级");
        s.Expect("EnglishStudyPage");
        // The meaning stays hidden until 看意思 is tapped.
        Assert.DoesNotContain("猫", s.Screen);
        s.Do("看意思");
        Assert.Contains("猫", s.Screen);
        s.Do("下一个");
        Assert.Contains("第 2 / 10 个", s.Screen);
        s.Do("上一个");
        // The first word is cat. The speech line ends with the word after a bracketed prefix.
        Assert.Contains("] cat\n", Spoken(s, () => s.Do("听发音")));
        s.Do("练习");
        // Maps grade-1 words to meanings from the bank. Word() reads the quiz word from a line
        // holding only a number and a lowercase word.
        var meaning = QuestionBank.Instance.Words(1).ToDictionary(w => w.Word, w => w.Meaning);
        string Word() => Line(s, @"^\s*\d+\s+([a-z]+)$");
        s.Do(s.Find("[" + meaning[Word()] + "]"));
        Assert.Contains("答对啦！🌟", s.Screen);
        Assert.Contains("⭐ 10", s.Screen);
        s.Do("下一题");
        // Picks the first Chinese option that is not the current word's meaning, which makes it a
        // wrong answer.
        var wrong = Regex.Matches(s.Screen, @"\[(\p{IsCJKUnifiedIdeographs}+)\]").Select(x => x.Groups[1].Value).First(o => o != meaning[Word()]);
        s.Do(s.Find("[" + wrong + "]"));
        Assert.Contains("再看看～", s.Screen);
        s.Do("返回");
        s.Expect("EnglishWorldPage");
        CheckIn(s, "英语学习");
    }

    [Fact]
    public void MathRhymeOpensItsTableAndChecksIn()
    {
        using var s = Open("口诀乐园", "MathRhymesPage");
        s.Do("乘法口诀");
        s.Expect("MathRhymeDetailPage");
        Assert.Contains("九九八十一", s.Screen);
        Assert.Contains("一一得一 ⏎ 二一得二  二二得四 ⏎ 三一得三  三二得六  三三得九 ⏎ 四一得四", s.Screen);   // 得 under ten
        Assert.Contains("四三十二  四四十六", s.Screen);   // none from ten up
        Assert.Contains("9×9=81", s.Screen);
        s.Do("back");
        s.Expect("MathRhymesPage");
        CheckIn(s, "口诀乐园");
    }

    [Fact]
    public void PoemDetailTurnsPagesAndReadsAloud()
    {
        using var s = Open("古诗学习", "PoemWorldPage");
        s.Do("童趣生活");
        s.Do("咏鹅");
        s.Expect("PoemDetailPage");
        Assert.Contains("1 / 4", s.Screen);
        s.Do("下一首");
        Assert.Contains("小娃撑小艇", s.Screen);
        s.Do("上一首");
        Assert.Contains("曲项向天歌", s.Screen);
        Assert.Contains("咏鹅，骆宾王。", Spoken(s, () => s.Do("朗读一遍")));
        s.Do("back");
        s.Expect("PoemWorldPage");
        CheckIn(s, "古诗学习");
    }

    [Fact]
    public void SafetyKnowledgeShowsATopicAndReachesTheQuiz()
    {
        using var s = Open("安全知识", "SafetyKnowledgePage");
        s.Do("交通安全");
        s.Expect("SafetyKnowledgeDetailPage");
        Assert.Contains("斑马线", s.Screen);
        s.Do("back");
        s.Expect("SafetyKnowledgePage");
        CheckIn(s, "安全知识");
        s.Do("闯关");
        s.Expect("SafetyQuizGamePage");
    }

    [Fact]
    public void BodyEncyclopediaShowsAPartAndReadsIt()
    {
        using var s = Open("身体百科", "BodyEncyclopediaPage");
        s.Do("身体内部");
        // The 身体内部 tab does not list 大脑.
        Assert.DoesNotContain("大脑", s.Screen);
        s.Do("心脏");
        Assert.Contains("把血液送到全身", s.Screen);
        Assert.Contains("] 心脏\n", Spoken(s, () => s.Do("🔊")));
        CheckIn(s, "身体百科");
    }

    [Fact]
    public void EyeExerciseCountsDownPausesStepsAndRestarts()
    {
        using var s = Open("眼保健操", "EyeExercisePage");
        // Waits for the first step's countdown to reach 9 seconds.
        Assert.True(s.Driver.WaitUntil(() => s.Screen.Contains("⏱ 9 秒")), "the step does not count down");
        s.Do("开始 / 暂停");
        // Takes the timer text right after pausing. After 1.2 s it must be unchanged.
        var paused = Line(s, @"(⏱ \d+ 秒)");
        Thread.Sleep(1200);
        Assert.Contains(paused, s.Screen);
        // The first 下一步 reaches section 2. Three more finish the exercise instead of showing
        // section 4, and 重来 goes back to section 1.
        s.Do("下一步");
        Assert.Contains("第 2 节 / 共 4 节", s.Screen);
        s.Do("下一步");
        s.Do("下一步");
        s.Do("下一步");
        Assert.Contains("眼睛操做完啦", s.Screen);
        Assert.DoesNotContain("第 4 节", s.Screen);
        s.Do("重来");
        Assert.Contains("第 1 节 / 共 4 节", s.Screen);
        CheckIn(s, "眼保健操");
    }

    [Fact]
    public void ScienceLabLoadsItsExtractedPages()
    {
        using var s = Open("科学实验室", "ScienceLabPage");
        // The lab page must point at the index.html extracted under the data folder, and the file
        // must exist there.
        Assert.True(s.Driver.WaitUntil(() => s.Screen.Contains("sciencelab/index.html")), s.Screen);
        Assert.True(File.Exists(Path.Combine(s.DataDir, "sciencelab", "index.html")));
        CheckIn(s, "科学实验室");
    }

    [Fact]
    public void NsfdLoadsItsExtractedPages()
    {
        using var s = Open("语音训练", "NsfdPage");
        Assert.True(s.Driver.WaitUntil(() => s.Screen.Contains("nsfd/index.html")), s.Screen);
        Assert.True(File.Exists(Path.Combine(s.DataDir, "nsfd", "index.html")));
        CheckIn(s, "语音训练");
    }

    [Fact]
    public void LearningPageGivesWayToTheLockoutWhenTimeRunsOut()
    {
        using var s = Open("学习天地", "LearnWorldPage");
        s.Do("三年级");
        s.Expect("OralPracticePage");
        var time = s.Get<IScreenTimeService>();
        s.OnUi(() =>
        {
            // Stops the timer, sets today's used time to 1.5 s below 3600 and starts it again. The
            // running timer crosses 3600 almost at once, and the page gives way to LockoutPage.
            // The lambda returns 0 only because OnUi takes a function.
            time.Stop();
            Preferences.Default.Set("kids_used_" + DateTime.Now.ToString("yyyyMMdd"), 3600 - 1.5);
            time.Start();
            return 0;
        });
        s.Expect("LockoutPage");
    }

    // ---------------------------------------------------------------- rules

    private static ExamQuestion Q(ExamQuestionKind kind, string answer) => new() { Kind = kind, Answer = answer, Options = ["a", "b", "c", "d"] };

    [Fact]
    public void ExamGraderScoresRightWrongAndBlankAnswers()
    {
        var fill = Q(ExamQuestionKind.Fill, "2|二");
        // "2|二" accepts either alternative. " 2.0 " is trimmed and still matches 2. The Apple case
        // shows that full-width letters, letter case and a trailing 。 are ignored, and × matches
        // *.
        Assert.True(ExamGrader.IsCorrect(fill, " 2.0 "));
        Assert.True(ExamGrader.IsCorrect(fill, "二"));
        Assert.True(ExamGrader.IsCorrect(Q(ExamQuestionKind.Fill, "Apple"), "ａｐｐｌｅ。"));
        Assert.True(ExamGrader.IsCorrect(Q(ExamQuestionKind.Fill, "3×4"), "3 * 4"));
        Assert.False(ExamGrader.IsCorrect(fill, "3"));
        // Whitespace only, and an empty answer against "\"\"", are both marked wrong.
        Assert.False(ExamGrader.IsCorrect(fill, "  "));
        Assert.False(ExamGrader.IsCorrect(Q(ExamQuestionKind.Fill, "\"\""), ""));
        // Choice answers ignore letter case. A blank Judge answer is wrong.
        Assert.True(ExamGrader.IsCorrect(Q(ExamQuestionKind.Choice, "B"), "b"));
        Assert.False(ExamGrader.IsCorrect(Q(ExamQuestionKind.Choice, "B"), "C"));
        Assert.True(ExamGrader.IsCorrect(Q(ExamQuestionKind.Judge, "对"), "对"));
        Assert.False(ExamGrader.IsCorrect(Q(ExamQuestionKind.Judge, "对"), "错"));
        Assert.False(ExamGrader.IsCorrect(Q(ExamQuestionKind.Judge, "对"), ""));
    }

    [Fact]
    public void OralGeneratorKeepsToTheTopicAndTheGrade()
    {
        // Checks 40 problems for every topic in each of the first four grades.
        foreach (var grade in Enum.GetValues<MathGrade>().Take(4))
        foreach (var topic in Enum.GetValues<OralTopic>())
        foreach (var p in OralGenerator.Generate(grade, topic, 40))
        {
            var expr = p.Expression.Replace(" = ?", "").Replace("×", "*").Replace("÷", "/");
            // Evaluates the expression with DataTable.Compute after turning × and ÷ into * and /.
            var exact = Convert.ToDouble(new System.Data.DataTable().Compute(expr, null));
            // For a remainder problem the exact value is Answer + Remainder / divisor. For
            // example, 17 ÷ 5 gives 3 + 2/5 = 3.4. The comparison is to 6 decimal places.
            Assert.Equal(exact, p.HasRemainder ? p.Answer + (double)p.Remainder / int.Parse(expr.Split('/')[1]) : p.Answer, 6);
            Assert.True(p.Answer >= 0, p.Expression);
            // The category prefix is checked only for addition and subtraction, or above Grade1,
            // because Grade1 has no × or ÷.
            if (topic is OralTopic.Add or OralTopic.Sub || grade > MathGrade.Grade1)
                Assert.StartsWith(topic switch { OralTopic.Add => "加法", OralTopic.Sub => "减法", OralTopic.Mul => "乘法", OralTopic.Div => "除法", OralTopic.Mixed => "混合", _ => "" }, p.Category);
            var n = Regex.Matches(p.Expression, @"\d+").Select(x => int.Parse(x.Value)).ToArray();
            // No carry means the units digits sum to less than 10 and the total stays under 100.
            // For example 23 + 45 passes and 27 + 45 fails.
            if (p.Category == "加法(不进位)") Assert.True(n[0] % 10 + n[1] % 10 < 10 && n[0] + n[1] < 100, p.Expression);
            // No borrow means the first units digit is at least the second's. For example 45 - 23
            // passes and 43 - 25 fails.
            if (p.Category == "减法(不借位)") Assert.True(n[0] % 10 >= n[1] % 10, p.Expression);
            if (grade == MathGrade.Grade1) Assert.True(n.Max() < 100 && p.Expression.IndexOfAny(['×', '÷']) < 0, p.Expression);
        }
        Assert.Equal("初三", OralGenerator.GradeTitle(MathGrade.Grade9));
    }

    [Fact]
    public void QuestionBankReseedsOnlyWhenASeedScriptChanges()
    {
        // A bare session with no Home screen is enough for the bank.
        using var s = new AppSession();
        ReopenBank();
        var bank = QuestionBank.Instance;
        var (maths, words, papers) = (bank.MathCount, bank.WordCount, bank.ExamPaperCount);
        Assert.True(maths > 0 && words > 0 && papers > 0);
        // PickMath(5, Add, 1) must return exactly one problem.
        Assert.Single(bank.PickMath(5, OralTopic.Add, 1));

        // A stray row survives a restart while the scripts are unchanged.
        using (var db = new SqliteConnection("Data Source=" + Path.Combine(s.DataDir, "questbank.db")))
        {
            db.Open();
            using var cmd = db.CreateCommand();
            // A row written straight into the database, bypassing the seed scripts.
            cmd.CommandText = "INSERT INTO math_problem(grade, topic, category, expression, answer) VALUES (5, 'add', '加法', '1 + 1 = ?', 2)";
            cmd.ExecuteNonQuery();
        }
        ReopenBank();
        // The stray row survives the reopen, so the database was not reseeded.
        Assert.Equal(maths + 1, bank.MathCount);

        var script = Path.Combine(AppContext.BaseDirectory, "Resources", "Raw", "questbank", "seed_math.sql");
        var original = File.ReadAllText(script);
        try
        {
            // Appends two rows to the seed script in the output folder.
            File.AppendAllText(script, "\nINSERT INTO math_problem(grade, topic, category, expression, answer) VALUES (9, 'mul', '乘法', '2 × 3 = ?', 6), (9, 'mul', '乘法', '4 × 3 = ?', 12);\n");
            ReopenBank();
            // After the change the count is maths + 2, not maths + 3: the reseed drops the stray
            // row and adds the two new ones. Words and papers stay the same.
            Assert.Equal((maths + 2, words, papers), (bank.MathCount, bank.WordCount, bank.ExamPaperCount));
        }
        finally
        {
            // Restores the script even if an assertion fails, so later runs see the packaged seed.
            File.WriteAllText(script, original);
        }
        ReopenBank();
        // Restoring the script reseeds again and brings back the original count.
        Assert.Equal(maths, bank.MathCount);
    }
}
