using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Models;

/// <summary>
/// 英语分年级数据：年级标题、分类词库与词汇练习题。
/// 题目结构：看英文单词 → 选中文释义。
/// </summary>
public static class EnglishData
{
    /// <summary>年级标题（如「一年级」）。</summary>
    public static string GradeTitle(this EnglishGrade g) => g switch
    {
        EnglishGrade.Grade1 => "一年级",
        EnglishGrade.Grade2 => "二年级",
        EnglishGrade.Grade3 => "三年级",
        EnglishGrade.Grade4 => "四年级",
        EnglishGrade.Grade5 => "五年级",
        EnglishGrade.Grade6 => "六年级",
        EnglishGrade.Grade7 => "初一",
        EnglishGrade.Grade8 => "初二",
        EnglishGrade.Grade9 => "初三",
        _ => "一年级",
    };

    /// <summary>按指定年级将词库按分类分组。</summary>
    public static List<EnglishCategory> Categories(EnglishGrade g) =>
        Words(g).GroupBy(w => w.Category).Select(grp => new EnglishCategory
        {
            Name = grp.Key, Words = grp.ToList(),
        }).ToList();

    /// <summary>获取指定年级词库（委托本地词库）。</summary>
    public static List<EnglishWord> Words(EnglishGrade g) => QuestionBank.Instance.Words((int)g + 1);

    /// <summary>
    /// One shared generator for all quizzes; System.Random instances are not thread-safe, so
    /// quizzes are expected to be built from one thread at a time.
    /// </summary>
    private static readonly Random R = new();

    /// <summary>构建指定年级词汇练习题目：本级词为正确项 + 本级/其他年级词干扰。</summary>
    public static List<EnglishQuizQuestion> BuildQuiz(EnglishGrade g, int count)
    {
        // Grade index is zero-based in the enum but the question bank takes 1-based grades, so
        // Grade1 asks for grade 1.
        var allWords = Words(g);
        var result = new List<EnglishQuizQuestion>();
        // An empty word list yields an empty quiz rather than throwing.
        if (allWords.Count == 0) return result;

        var arr = allWords.ToList();
        // Fisher-Yates shuffle on a copy, so the bank's list order is left untouched and each word
        // is a target at most once.
        for (int i = arr.Count - 1; i > 0; i--)
        {
            int j = R.Next(i + 1);
            (arr[i], arr[j]) = (arr[j], arr[i]);
        }

        // Never more questions than words: asking for 20 from 12 words gives 12.
        int n = Math.Min(count, arr.Count);
        for (int k = 0; k < n; k++)
        {
            var target = arr[k];
            var used = new HashSet<string> { target.Meaning };
            var options = new List<string> { target.Meaning };

            // 干扰选项优先本年级其他词，再跨年级补足
            var pool = arr.Where(x => x.Meaning != target.Meaning && !used.Contains(x.Meaning)).ToList();
            // Fewer than three distractors in this grade pulls meanings from other grades; a
            // question can still end up with fewer than four options if all words share few
            // distinct meanings.
            if (pool.Count < 3)
            {
                pool.AddRange(QuestionBank.Instance.AllWords()
                    .Where(x => x.Grade != g && x.Meaning != target.Meaning && !used.Contains(x.Meaning)));
            }
            // Partial shuffle that stops once four options exist; duplicate meanings in the pool
            // are skipped by the used set, not removed.
            for (int m = pool.Count - 1; m > 0 && options.Count < 4; m--)
            {
                int j = R.Next(m + 1);
                if (!used.Contains(pool[j].Meaning))
                {
                    used.Add(pool[j].Meaning);
                    options.Add(pool[j].Meaning);
                }
                (pool[m], pool[j]) = (pool[j], pool[m]);
            }
            // Shuffle options so the correct answer is not always first.
            for (int m = options.Count - 1; m > 0; m--)
            {
                int j = R.Next(m + 1);
                (options[m], options[j]) = (options[j], options[m]);
            }

            // CorrectIndex is found after shuffling, and meanings in options are distinct, so
            // IndexOf hits exactly the right one.
            result.Add(new EnglishQuizQuestion
            {
                Word = target,
                Options = options,
                CorrectIndex = options.IndexOf(target.Meaning),
            });
        }
        return result;
    }
}
