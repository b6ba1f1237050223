/*
 * Serves an offline bank of arithmetic problems, English words and exam papers from one SQLite
 * file in the app data folder. Every public member first calls EnsureReady. On first use,
 * EnsureReady creates all tables, reads the three packaged seed scripts, hashes them, and reruns
 * them only when the hash differs from the one stored in meta. If setup throws, the instance is
 * marked broken, and every query then returns an empty list or zero instead of failing. Each query
 * opens its own short-lived connection. Only word lists are cached in memory: one cache per grade,
 * plus a separate one for the full list.
 */
using System.Data;
using KidsSafeDesktop.Models;
using Microsoft.Data.Sqlite;
using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Services;

/// <summary>
/// 儿童题库：离线口算题 + 英语单词 + 试卷。
/// 存储：SQLite，单文件 questbank.db；首次启动时从包内 SQL 种子脚本导入，
/// 后续靠 meta.seed_fingerprint 判断是否需要重导（脚本内容变了才重导）。
/// </summary>
public sealed class QuestionBank
{
    /// <summary>
    /// One process-wide instance; the private constructor means every caller shares the readiness
    /// flags and the word caches.
    /// </summary>
    public static QuestionBank Instance { get; } = new();

    /// <summary>
    /// Written to meta as seed_version after a reseed; whether to reseed is decided by the
    /// fingerprint alone, not by this number.
    /// </summary>
    private const int SeedVersion = 1;
    private const string DbFileName = "questbank.db";

    // 种子脚本按导入顺序排列：先数学、再英语、再试卷 —— 都受 meta.seed_fingerprint 守护。
    private static readonly string[] SeedScripts = { "questbank/seed_math.sql", "questbank/seed_english.sql", "questbank/seed_exam.sql" };

    /// <summary>自包含建表脚本：不论先导入哪份种子，都能保证所有表都存在。</summary>
    private static readonly string TableSql = """
        CREATE TABLE IF NOT EXISTS meta(
            key   TEXT PRIMARY KEY,
            value TEXT NOT NULL
        );
        CREATE TABLE IF NOT EXISTS math_problem(
            id         INTEGER PRIMARY KEY AUTOINCREMENT,
            grade      INTEGER NOT NULL,
            topic      TEXT    NOT NULL,
            category   TEXT    NOT NULL,
            expression TEXT    NOT NULL,
            answer     REAL    NOT NULL
        );
        CREATE INDEX IF NOT EXISTS ix_math_grade_topic ON math_problem(grade, topic);
        CREATE TABLE IF NOT EXISTS english_word(
            id       INTEGER PRIMARY KEY AUTOINCREMENT,
            grade    INTEGER NOT NULL,
            category TEXT    NOT NULL,
            word     TEXT    NOT NULL,
            meaning  TEXT    NOT NULL,
            phonetic TEXT    NOT NULL DEFAULT '',
            emoji    TEXT    NOT NULL DEFAULT ''
        );
        CREATE INDEX IF NOT EXISTS ix_word_grade ON english_word(grade);
        CREATE TABLE IF NOT EXISTS exam_paper(
            id           INTEGER PRIMARY KEY AUTOINCREMENT,
            code         TEXT    NOT NULL UNIQUE,
            grade        INTEGER NOT NULL,
            subject      TEXT    NOT NULL,
            title        TEXT    NOT NULL,
            term         TEXT    NOT NULL DEFAULT '',
            duration_min INTEGER NOT NULL DEFAULT 60,
            note         TEXT    NOT NULL DEFAULT ''
        );
        CREATE INDEX IF NOT EXISTS ix_exam_paper_grade ON exam_paper(grade, subject);
        CREATE TABLE IF NOT EXISTS exam_question(
            id       INTEGER PRIMARY KEY AUTOINCREMENT,
            paper_id INTEGER NOT NULL,
            ordinal  INTEGER NOT NULL,
            kind     TEXT    NOT NULL,
            stem     TEXT    NOT NULL,
            options  TEXT    NOT NULL DEFAULT '',
            answer   TEXT    NOT NULL,
            explain  TEXT    NOT NULL DEFAULT ''
        );
        CREATE INDEX IF NOT EXISTS ix_exam_question_paper ON exam_question(paper_id, ordinal);
        """;

    /// <summary>
    /// Filled once by AllWords from an unfiltered query and kept apart from _wordCache, so a
    /// per-grade lookup never reuses it.
    /// </summary>
    private List<EnglishWord>? _allWords;            // 全词表缓存
    /// <summary>
    /// _ready and _broken are each set at most once inside EnsureReady and never cleared, so a
    /// failed setup is not retried for the life of the process.
    /// </summary>
    private bool _ready;
    private bool _broken;                            // 种子 / 存储不可用：题库降级为空，但别的功能照常跑
    /// <summary>
    /// Guards the two flags and both word caches; database queries themselves run outside it.
    /// </summary>
    private readonly object _gate = new();
    // 按 grade 缓存每次 SELECT 出来的词表 —— 词表是只读种子，运行时不会变化，所以无需失效机制。
    private readonly Dictionary<int, List<EnglishWord>> _wordCache = new();

    private QuestionBank() { }

    /// <summary>
    /// True only after setup succeeded without error.
    /// </summary>
    public bool IsAvailable { get { lock (_gate) return _ready && !_broken; } }

    /// <summary>
    /// Total stored arithmetic problems; 0 when setup failed or the query throws, since Scalar
    /// swallows errors.
    /// </summary>
    public int MathCount
    {
        get
        {
            EnsureReady();
            return Scalar("SELECT COUNT(*) FROM math_problem");
        }
    }

    public int WordCount
    {
        get
        {
            EnsureReady();
            return Scalar("SELECT COUNT(*) FROM english_word");
        }
    }

    /// <summary>页面首次进入时调用；幂等、失败即静默降级。</summary>
    public void EnsureReady()
    {
        // Fast path without the lock once either flag is set; the repeated check under the lock
        // stops two first callers from both initializing.
        if (_ready || _broken) return;
        lock (_gate)
        {
            if (_ready || _broken) return;
            // Initialize runs on a thread-pool thread while the caller blocks until it ends; any
            // exception from it, including a missing seed script, lands in the catch and marks the
            // bank broken for good.
            try { Task.Run(Initialize).GetAwaiter().GetResult(); _ready = true; }
            catch { _broken = true; /* 题库不可用不影响其余功能 */ }
        }
    }

    // ------------------------------------------------------------------ 口算
    /// <summary>按年级 + 专题抽题；专题题量不够时用本年级混合题补齐，保证每道都不重复。</summary>
    public List<OralProblem> PickMath(int grade, OralTopic topic, int count)
    {
        EnsureReady();
        // An empty list comes back when the bank is unavailable or count is zero or negative.
        if (!IsAvailable || count <= 0) return new List<OralProblem>();
        // A topic with no mapping gives a null key, which draws from the whole grade and skips the
        // top-up branch below.
        var key = TopicKey(topic);
        try
        {
            var result = QueryMath(grade, key, count);
            // Example: the topic holds 3 problems and count is 10, so result has 3. Up to 30
            // random grade-wide problems are then scanned, and those whose expression is new are
            // appended until 10 are reached. If the topic has none, the grade-wide query replaces
            // the result first.
            if (key is not null && result.Count < count)
            {
                // 所选专题题量不足 → 本年级混合题补足
                if (result.Count == 0) result = QueryMath(grade, null, count);
                if (result.Count < count)
                {
                    // Uniqueness is by expression text only, so two rows with the same expression
                    // but a different category count as duplicates.
                    var seen = result.Select(p => p.Expression).ToHashSet();
                    // Asking for three times count leaves room to skip repeats; if the grade has
                    // too few distinct expressions, the result stays shorter than count.
                    foreach (var extra in QueryMath(grade, null, count * 3))
                    {
                        if (result.Count >= count) break;
                        if (seen.Add(extra.Expression)) result.Add(extra);
                    }
                }
            }
            return result;
        }
        catch { return new List<OralProblem>(); }
    }

    /// <summary>
    /// Maps the topic enum to the topic column values in math_problem; any other value yields null,
    /// meaning no topic filter.
    /// </summary>
    private static string? TopicKey(OralTopic topic) => topic switch
    {
        OralTopic.Add => "add",
        OralTopic.Sub => "sub",
        OralTopic.Mul => "mul",
        OralTopic.Div => "div",
        OralTopic.Mixed => "mix",
        _ => null,
    };

    /// <summary>
    /// Draws up to count random rows for a grade, optionally limited to one topic; it returns fewer
    /// when fewer match, never removes duplicates, and lets exceptions reach PickMath's catch.
    /// </summary>
    private static List<OralProblem> QueryMath(int grade, string? topic, int count)
    {
        using var conn = Open();
        using var cmd = conn.CreateCommand();
        // ORDER BY RANDOM()：随机抽题交给 SQLite。
        cmd.CommandText = topic is null
            ? "SELECT category, expression, answer FROM math_problem WHERE grade = $g ORDER BY RANDOM() LIMIT $n"
            : "SELECT category, expression, answer FROM math_problem WHERE grade = $g AND topic = $t ORDER BY RANDOM() LIMIT $n";
        cmd.Parameters.AddWithValue("$g", grade);
        cmd.Parameters.AddWithValue("$n", count);
        if (topic is not null) cmd.Parameters.AddWithValue("$t", topic);
        var list = new List<OralProblem>(count);
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            // Answers are rounded to four decimals, so a stored 0.333333333 becomes 0.3333.
            list.Add(new OralProblem
            {
                Category = reader.GetString(0),
                Expression = reader.GetString(1),
                Answer = Math.Round(reader.GetDouble(2), 4),
            });
        }
        return list;
    }

    // ------------------------------------------------------------------ 英语
    /// <summary>指定年级的全部词条（grade 为库中的年级编号）。</summary>
    public List<EnglishWord> Words(int grade)
    {
        // The lock is dropped while querying, so two callers missing the same grade may both
        // query, and the later one overwrites the cache entry.
        EnsureReady();
        if (!IsAvailable) return new List<EnglishWord>();
        lock (_gate)
        {
            // The cached list object itself is returned, so all callers for a grade share one
            // instance.
            if (_wordCache.TryGetValue(grade, out var cached)) return cached;
        }
        var result = QueryWords(grade);
        lock (_gate)
        {
            _wordCache[grade] = result;
        }
        return result;
    }

    /// <summary>
    /// Every word across all grades, ordered by grade, category and id, and cached the same way as
    /// Words.
    /// </summary>
    public List<EnglishWord> AllWords()
    {
        EnsureReady();
        if (!IsAvailable) return new List<EnglishWord>();
        lock (_gate)
        {
            if (_allWords is not null) return _allWords;
        }
        var result = QueryWords(grade: null);
        lock (_gate)
        {
            _allWords = result;
        }
        return result;
    }

    // ------------------------------------------------------------------ 试卷
    public int ExamPaperCount
    {
        get
        {
            EnsureReady();
            return Scalar("SELECT COUNT(*) FROM exam_paper");
        }
    }

    public int ExamQuestionCount
    {
        get
        {
            EnsureReady();
            return Scalar("SELECT COUNT(*) FROM exam_question");
        }
    }

    /// <summary>指定年级的全部试卷元数据；不含题目正文与答案。未知科目的试卷跳过。</summary>
    public List<ExamPaper> Papers(int grade)
    {
        EnsureReady();
        if (!IsAvailable) return new List<ExamPaper>();
        // Rows read before an exception stay in the list, so a failure mid-read gives a partial
        // result rather than an empty one.
        var list = new List<ExamPaper>();
        try
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            // Chinese papers sort first, then math, then any other subject, each group by id; the
            // subquery attaches each paper's question count without loading the questions.
            cmd.CommandText =
                "SELECT p.id, p.grade, p.subject, p.title, p.term, p.duration_min, p.note,\n" +
                "       (SELECT COUNT(*) FROM exam_question q WHERE q.paper_id = p.id)\n" +
                "FROM exam_paper p\n" +
                "WHERE p.grade = $g\n" +
                "ORDER BY CASE p.subject WHEN 'chinese' THEN 0 WHEN 'math' THEN 1 ELSE 2 END, p.id";
            cmd.Parameters.AddWithValue("$g", grade);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Subject codes that ExamSubjectInfo.FromCode maps to null are dropped, so such
                // papers never appear.
                var code = ExamSubjectInfo.FromCode(reader.GetString(2));
                if (code is null) continue;
                list.Add(new ExamPaper
                {
                    Id = reader.GetInt32(0),
                    Grade = reader.GetInt32(1),
                    Subject = code.Value,
                    Title = reader.GetString(3),
                    Term = reader.GetString(4),
                    DurationMin = reader.GetInt32(5),
                    Note = reader.GetString(6),
                    QuestionCount = reader.GetInt32(7),
                });
            }
        }
        catch { /* 题库不可用，返回已收集的 */ }
        return list;
    }

    /// <summary>单张试卷的全部题目，按 ordinal 排序；不分页。</summary>
    public List<ExamQuestion> Questions(int paperId)
    {
        EnsureReady();
        if (!IsAvailable) return new List<ExamQuestion>();
        var list = new List<ExamQuestion>();
        try
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText =
                "SELECT id, paper_id, ordinal, kind, stem, options, answer, explain\n" +
                "FROM exam_question\n" +
                "WHERE paper_id = $p\n" +
                "ORDER BY ordinal, id";
            cmd.Parameters.AddWithValue("$p", paperId);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Any kind other than choice or judge, including an unexpected value, is treated
                // as fill-in.
                var kind = reader.GetString(3) switch
                {
                    "choice" => ExamQuestionKind.Choice,
                    "judge" => ExamQuestionKind.Judge,
                    _ => ExamQuestionKind.Fill,
                };
                var options = new List<string>();
                // Options are kept as one pipe-separated string; "A|B||C" gives three options
                // because empty pieces are dropped, and a blank string gives none.
                var raw = reader.GetString(5);
                if (!string.IsNullOrWhiteSpace(raw))
                    options.AddRange(raw.Split('|', StringSplitOptions.RemoveEmptyEntries));
                list.Add(new ExamQuestion
                {
                    Id = reader.GetInt32(0),
                    PaperId = reader.GetInt32(1),
                    Ordinal = reader.GetInt32(2),
                    Kind = kind,
                    Stem = reader.GetString(4),
                    Options = options,
                    Answer = reader.GetString(6),
                    Explain = reader.GetString(7),
                });
            }
        }
        catch { /* 题库不可用，返回已收集的 */ }
        return list;
    }

    /// <summary>
    /// A null grade returns every word ordered by grade then category; a given grade filters to it
    /// and orders by category then id.
    /// </summary>
    private static List<EnglishWord> QueryWords(int? grade)
    {
        using var conn = Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = grade is null
            ? "SELECT grade, category, word, meaning, phonetic, emoji FROM english_word ORDER BY grade, category, id"
            : "SELECT grade, category, word, meaning, phonetic, emoji FROM english_word WHERE grade = $g ORDER BY category, id";
        if (grade is not null) cmd.Parameters.AddWithValue("$g", grade.Value);
        var list = new List<EnglishWord>();
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            // The stored grade is shifted down by one before the enum cast, so a row with grade 1
            // becomes enum value 0.
            list.Add(new EnglishWord
            {
                Grade = (EnglishGrade)(reader.GetInt32(0) - 1),
                Category = reader.GetString(1),
                Word = reader.GetString(2),
                Meaning = reader.GetString(3),
                Phonetic = reader.GetString(4),
                Emoji = reader.GetString(5),
            });
        }
        return list;
    }

    // ------------------------------------------------------------------ 初始化 / 种子
    private static void Initialize()
    {
        // Tables are created first, so ReadMeta below finds a meta table even in a brand-new file.
        using var conn = Open();
        using (var cmd = conn.CreateCommand()) { cmd.CommandText = TableSql; cmd.ExecuteNonQuery(); }
        // 预先读好全部种子脚本并计算指纹 —— 只有指纹真的变了才导入。
        var scripts = new List<(string Name, string Sql)>();
        foreach (var name in SeedScripts)
        {
            // Any missing or blank script aborts setup before anything is imported; EnsureReady
            // then marks the bank broken.
            var script = ReadSeedScript(name);
            if (string.IsNullOrWhiteSpace(script)) throw new InvalidOperationException($"种子脚本 {name} 为空或缺失。");
            scripts.Add((name, script));
        }
        var fingerprint = Fingerprint(scripts);
        // A matching fingerprint means the stored data came from exactly these scripts, so import
        // is skipped; a new database has no stored fingerprint and always imports.
        if (ReadMeta(conn, "seed_fingerprint") == fingerprint) return;
        // 每份脚本在各自的事务里整体执行。
        foreach (var (_, script) in scripts)
        {
            // Each script commits on its own; if a later one fails, the earlier ones stay applied
            // but no fingerprint is written, so the next launch runs all scripts again.
            using var tx = conn.BeginTransaction();
            using (var cmd = conn.CreateCommand()) { cmd.Transaction = tx; cmd.CommandText = script; cmd.ExecuteNonQuery(); }
            tx.Commit();
        }
        // Reached only after every script has committed.
        WriteMeta(conn, "seed_fingerprint", fingerprint);
        WriteMeta(conn, "seed_version", SeedVersion.ToString());
    }

    /// <summary>把整套种子脚本（名称 + 内容）压成一个字符串指纹（UTF-8 SHA-256）。</summary>
    private static string Fingerprint(List<(string Name, string Sql)> scripts)
    {
        using var sha = System.Security.Cryptography.SHA256.Create();
        var sb = new System.Text.StringBuilder();
        // Name, newline, body and a NUL separator per script, so renaming or reordering scripts
        // also changes the hash; the result is 64 lowercase hex characters.
        foreach (var (name, sql) in scripts) { sb.Append(name).Append('\n').Append(sql).Append('\0'); }
        return Convert.ToHexString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(sb.ToString()))).ToLowerInvariant();
    }

    /// <summary>从包内读 UTF-8 文本种子脚本；读不出来返回空串（由上层抛异常后降级）。</summary>
    private static string ReadSeedScript(string name)
    {
        try
        {
            // Blocks on the async package read; any failure yields an empty string, which
            // Initialize treats as a missing script.
            using var stream = FileSystem.OpenAppPackageFileAsync(name).GetAwaiter().GetResult();
            using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
            return reader.ReadToEnd();
        }
        catch { return string.Empty; }
    }

    private static string ReadMeta(SqliteConnection conn, string key)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT value FROM meta WHERE key = $k";
        cmd.Parameters.AddWithValue("$k", key);
        // A missing key or a non-text value both yield an empty string.
        return cmd.ExecuteScalar() as string ?? "";
    }

    private static void WriteMeta(SqliteConnection conn, string key, string value)
    {
        using var cmd = conn.CreateCommand();
        // Upsert: inserts the key or replaces its value, so rewriting the fingerprint after a
        // reseed keeps a single row.
        cmd.CommandText = "INSERT INTO meta(key, value) VALUES($k, $v) ON CONFLICT(key) DO UPDATE SET value = excluded.value";
        cmd.Parameters.AddWithValue("$k", key);
        cmd.Parameters.AddWithValue("$v", value);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Runs a one-value query without checking IsAvailable; any failure, such as a missing table,
    /// returns 0.
    /// </summary>
    private int Scalar(string sql)
    {
        try
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            return Convert.ToInt32(cmd.ExecuteScalar() ?? 0);
        }
        catch { return 0; }
    }

    /// <summary>
    /// A fresh connection on every call, owned and disposed by the caller; ReadWriteCreate makes
    /// the file on first open, and shared cache lets this process's connections share one page
    /// cache.
    /// </summary>
    private static SqliteConnection Open()
    {
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = Path.Combine(FileSystem.AppDataDirectory, DbFileName),
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Shared,
        };
        var conn = new SqliteConnection(builder.ToString());
        conn.Open();
        return conn;
    }
}
