/*
 * Drives the care, diary, chore and special-needs pages through an AppSession, reading the
 * rendered screen text and what the host prints to the console, then calls the journal,
 * diary-lock, diary, chore and story stores directly. Page tests reach their page through Open,
 * Care or Special, which reset the process-wide chore store first. Polling helpers such as Shows
 * and ClearLevelByTrial wait on screen text, because game rounds and feedback arrive after a
 * delay. The store tests start a bare AppSession and check counts, points and lock waits exactly,
 * so each relies on the session's own empty data folder.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;
using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Tests;

/// <summary>关爱中心, 我的日记, 家务小英雄 and 特需关爱: their pages from the Home tiles, then the stores they rest on.</summary>
public class CareTests
{
    private static AppSession Open(string tile, string page)
    {
        // Opens Home, taps one tile and checks the page type, so every page test here starts from
        // the same entry path.
        var s = AppSession.AtHome();
        // ChoreService keeps its store for the process; each run here starts from its own data folder.
        typeof(ChoreService).GetField("_store", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        s.Do(tile);
        s.Expect(page);
        return s;
    }

    private static AppSession Care(string tile, string page)
    {
        // Care-center pages are two taps deep: the 关爱中心 hub first, then the named tile.
        var s = Open("关爱中心", "CareCenterPage");
        s.Do(tile);
        s.Expect(page);
        return s;
    }

    private static AppSession Special(string tile, string page)
    {
        // Special-needs pages sit behind the 特需关爱 hub the same way.
        var s = Open("特需关爱", "SpecialHubPage");
        s.Do(tile);
        s.Expect(page);
        return s;
    }

    /// <summary>
    /// Polls the screen every 50 ms for up to «seconds». It returns false instead of asserting, so
    /// callers can put the current screen into the failure message.
    /// </summary>
    private static bool Shows(AppSession s, string text, double seconds = 8)
    {
        var clock = Stopwatch.StartNew();
        while (!s.Screen.Contains(text))
        {
            if (clock.Elapsed.TotalSeconds > seconds) return false;
            Thread.Sleep(50);
        }
        return true;
    }

    /// <summary>What the host printed (speech, launcher, browser) while the action ran.</summary>
    private static string Printed(AppSession s, Action act)
    {
        var was = Console.Out;
        var said = new StringWriter();
        // Output is redirected to a synchronized writer because speech and launcher lines can be
        // printed from other threads.
        Console.SetOut(TextWriter.Synchronized(said));
        // WaitIdle plus a short sleep lets output from work the action started land before the
        // writer is swapped back; the finally block restores Console.Out even if the action
        // throws.
        try { act(); s.Driver.WaitIdle(); Thread.Sleep(200); }
        finally { Console.SetOut(was); }
        return said.ToString();
    }

    /// <summary>
    /// Find returns a control's number, and "N = text" sets that control's value.
    /// </summary>
    private static void Type(AppSession s, string field, string text) => s.Do(s.Find(field) + " = " + text);

    /// <summary>Taps without waiting for the handler's pause, to see the feedback shown during it.</summary>
    private static void Glance(AppSession s, string command)
    {
        var wait = s.Driver.HandlerWait;
        // HandlerWait is restored in finally, so later commands in the test wait for the handler's
        // pause again.
        s.Driver.HandlerWait = TimeSpan.Zero;
        try { s.Do(command); }
        finally { s.Driver.HandlerWait = wait; }
    }

    /// <summary>Types a PIN on the diary's keypad.</summary>
    private static void Keypad(AppSession s, string pin)
    {
        // Each digit is one tap on the key labelled "[d]". For example, "2580" taps [2], [5], [8]
        // and then [0].
        foreach (var d in pin) s.Do(s.Find($"[{d}]"));
    }

    /// <summary>The tone files WindowsSoundService wrote for ISoundService.PlayNotes and the other sounds.</summary>
    private static string[] Tones(AppSession s) =>
        Directory.Exists(Path.Combine(s.DataDir, "cache")) ? Directory.GetFiles(Path.Combine(s.DataDir, "cache"), "kidsfx_*.wav") : [];

    /// <summary>
    /// The check is by file path: only a tone file name absent from the «before» snapshot counts,
    /// and the wait is up to 3 s.
    /// </summary>
    private static void PlayedNewTones(AppSession s, string[] before) =>
        Assert.True(s.Driver.WaitUntil(() => Tones(s).Except(before).Any(), TimeSpan.FromSeconds(3)), "no new tone was played");

    /// <summary>
    /// Clears one level of a repeat-the-order game the way a child who missed it would: replays
    /// what the game already took, then tries the keys in turn for the next place.
    /// </summary>
    private static void ClearLevelByTrial(AppSession s, string[] keys, string yourTurn, string nextLevel)
    {
        // «known» holds the keys confirmed in order so far, and «wrong» holds the keys already
        // ruled out for the next place.
        var known = new List<string>();
        var wrong = new HashSet<string>();
        // Each attempt is one round. For example, with keys 哆, 咪, 嗦 and a hidden order 咪, 哆,
        // attempt 1 taps 哆, which gets no ✅, so 哆 goes into «wrong». Attempt 2 replays nothing and
        // taps 咪, which gets ✅; 咪 goes into «known» and «wrong» is cleared. It then taps 哆, and
        // the next-level text appears.
        for (var attempt = 0; attempt < 40; attempt++)
        {
            Assert.True(Shows(s, yourTurn), s.Screen);
            // A wrong tap starts the round over, so every confirmed key is replayed before a new
            // one is tried.
            known.ForEach(k => s.Do(s.Find(k)));
            while (true)
            {
                // This takes the first untried key. If every key has been ruled out for a place,
                // First throws instead of looping.
                var key = keys.First(k => !wrong.Contains(k));
                s.Do(s.Find(key));
                var screen = s.Screen;
                // Either the next-level text or the 🎉 celebration ends the level. Shows then waits
                // for the level text in case only the celebration was up.
                if (screen.Contains(nextLevel) || screen.Contains("🎉"))
                {
                    Assert.True(Shows(s, nextLevel), s.Screen);
                    return;
                }
                if (!screen.Contains("✅"))
                {
                    wrong.Add(key);
                    break;
                }
                known.Add(key);
                // Once a place is found, the keys ruled out for it are allowed again for the
                // following place.
                wrong.Clear();
            }
        }
        Assert.Fail("the level was not cleared:\n" + s.Screen);
    }

    /// <summary>A local page in a web view: extracted, loaded, back to the top, external links handed on, retry after a failure, reload.</summary>
    private static void WebDocument(string tile, string page, string folder, string title, Action<AppSession>? more = null)
    {
        using var s = Care(tile, page);
        // The page title appears in «» once the extracted index.html has loaded into the web view.
        Assert.True(Shows(s, $"«{title}»"), s.Screen);
        Assert.True(File.Exists(Path.Combine(s.DataDir, folder, "index.html")));
        s.Do("↑");
        var web = s.Find("(web)");
        // Setting the web view to an external address must hand the address to the browser and
        // leave the view on the local document, as the next line checks.
        Assert.Contains("[Browser] open https://example.org/", Printed(s, () => s.Do(web + " = https://example.org/")));
        Assert.Contains($"{folder}/index.html «{title}»", s.Screen);
        // Pages that also show a [刷新] button get the failure-and-recover cycle twice, once through
        // 再试一次 and once through 刷新. Other pages get it only through 再试一次.
        foreach (var again in s.Screen.Contains("[刷新]") ? ["再试一次", "刷新"] : new[] { "再试一次" })
        {
            // A file URL that does not exist makes the web component report Failure, and the page
            // shows it.
            s.Do(s.Find("(web)") + " = file:///nonexistent/page.html");
            Assert.Contains("系统网页组件返回了 Failure", s.Screen);
            s.Do(again);
            Assert.True(Shows(s, $"{folder}/index.html «{title}»"), s.Screen);
        }
        // The optional step runs on the same session after the reload checks, as the depression
        // page's hotline check does.
        more?.Invoke(s);
    }

    // ---------------------------------------------------------------- 关爱中心

    [Fact]
    public void CareCenterRecordsTheMoodReadsWarmWordsAndDialsAHotline()
    {
        using var s = Open("关爱中心", "CareCenterPage");
        s.Do("开心");
        s.Do("今天自己煮了面");
        Assert.Contains("今天：😄 开心", s.Screen);
        Assert.Contains("已记下：开心", s.Screen);
        // The stored entry keeps the mood's id ("happy") and not its label, along with the note
        // typed after choosing it.
        Assert.Equal(("happy", "今天自己煮了面"), (CareJournal.TodayEntry()!.MoodId, CareJournal.TodayEntry()!.Note));
        // This captures the quoted sentence under the 今天送你一句话 heading. The line before it starts
        // with a number, which the regex skips.
        string Warm() => Regex.Match(s.Screen, @"今天送你一句话\s*\n\s*\d+\s+“(.+)”").Groups[1].Value;
        var word = Warm();
        s.Do("换一句");
        Assert.NotEqual(word, Warm());
        // The spoken line is printed after a closing bracket, so "] " plus the sentence matches
        // the words read aloud.
        Assert.Contains("] " + Warm(), Printed(s, () => s.Do("🔊 读给我听")));
        Assert.Contains("[Launcher] open tel:12355", Printed(s, () => s.Do("拨打")));
    }

    [Fact]
    public void MoodJournalShowsTheRecordedMoods()
    {
        using var s = Open("关爱中心", "CareCenterPage");
        s.Do("难过");
        s.Do("不用了");
        s.Do("看趋势 →");
        s.Expect("MoodJournalPage");
        // The number shown next to 记录天数 must be 1 after a single mood.
        Assert.Matches(@"\d+\s+1\s*\n\s*\d+\s+记录天数", s.Screen);
        Assert.Contains("最近 14 天你记录了 1 天", s.Screen);
        Assert.Contains("😢", s.Screen);
    }

    [Fact]
    public void DiaryWritesSearchesDeletesAndLocks()
    {
        using var s = Open("我的日记", "DiaryPage");
        // The first PIN entry sets the lock and the second confirms it.
        Keypad(s, "2580");
        Keypad(s, "2580");
        s.Do("不用了");
        Assert.Contains("篇日记", s.Screen);
        var prompt = s.Screen;
        s.Do("换一句");
        // 换一句 must change some of the prompt text, so the whole screen text differs.
        Assert.NotEqual(prompt, s.Screen);
        foreach (var (title, body) in new[] { ("公园", "今天去公园放风筝"), ("考试", "数学有点难") })
        {
            s.Do("✍️ 写一篇");
            Type(s, "(entry)", title);
            Type(s, "(editor)", body);
            s.Do("保存");
        }
        Assert.Equal(2, DiaryStore.Count);
        Type(s, "搜一搜", "风筝");
        Assert.Contains("公园", s.Screen);
        Assert.DoesNotContain("考试", s.Screen);
        // Clearing the search brings back the full list, so the 考试 entry can be found and opened.
        Type(s, "搜一搜", "");
        s.Do(s.Find("考试"));
        s.Do("🗑 删掉这一篇");
        s.Do("删掉");
        Assert.Equal("公园", DiaryStore.All().Single().Title);
        // Locking shows the PIN prompt again. A wrong PIN shows 不对哦, and the right one reopens the
        // diary with its saved entry.
        s.Do("🔒");
        Assert.Contains("输入你的 4 位密码", s.Screen);
        Keypad(s, "1111");
        Assert.Contains("不对哦", s.Screen);
        Keypad(s, "2580");
        Assert.Contains("今天去公园放风筝", s.Screen);
    }

    [Fact]
    public void DiaryCoolsDownAfterWrongPinsAndTheParentPinResetsIt()
    {
        using var s = Care("我的日记", "DiaryPage");
        Keypad(s, "2580");
        Keypad(s, "2580");
        s.Do("不用了");
        s.Do("✍️ 写一篇");
        Type(s, "(editor)", "秘密");
        s.Do("🔒");
        // Five wrong PINs start the cool-down, and the keypad keys show as disabled.
        for (var i = 0; i < 5; i++) Keypad(s, "1111");
        Assert.Contains("试了太多次，等", s.Screen);
        Assert.Contains("[2] (disabled)", s.Screen);
        s.Do("忘记密码了？");
        s.Do("让家长重置");
        // A wrong parent PIN must leave the diary lock in place, as the next assertion checks.
        s.Do("0000");
        s.Do("好");
        Assert.True(DiaryLock.IsSet);
        s.Do("忘记密码了？");
        s.Do("让家长重置");
        s.Do(AppSession.Pin);
        // This option clears only the diary PIN; the entry written above must survive, as the
        // assertion on its body shows.
        s.Do("只重置日记密码（内容保留）");
        s.Do("好");
        Assert.False(DiaryLock.IsSet);
        Assert.Equal("秘密", DiaryStore.All().Single().Body);
        Assert.Contains("给自己设一个密码", s.Screen);
        // After the reset the page asks for a new PIN, and no key stays disabled.
        Assert.DoesNotContain("(disabled)", s.Screen);
    }

    [Fact]
    public void CareLessonIsReadAndFinishedWithEncouragement()
    {
        using var s = Care("心理小课堂", "CareLessonPage");
        s.Do(s.Find("想爸爸妈妈了怎么办"));
        s.Expect("CareLessonDetailPage");
        // Reading aloud prints the lesson title after a closing bracket.
        Assert.Contains("] 想爸爸妈妈了怎么办", Printed(s, () => s.Do("🔊 读给我听")));
        s.Do("✅ 我看完了");
        s.Expect("EncouragePage");
        Assert.Contains("看完了「想爸爸妈妈了怎么办」", s.Screen);
        // Finishing the lesson opens the encouragement page with the lesson name and the stars
        // earned.
        Assert.Contains("+2 颗星星", s.Screen);
    }

    [Fact]
    public void ParentGuideShowsTheLocalGuide() => WebDocument("成长指南", "ParentGuidePage", "parentguide", "成长指南");

    [Fact]
    public void ChildPsychShowsTheLocalPage() => WebDocument("儿童心理学", "ChildPsychPage", "childpsych", "儿童心理学");

    [Fact]
    public void DepressionShowsTheLocalPageAndDialsItsHotlines() =>
        WebDocument("抑郁症专区", "DepressionPage", "depression", "抑郁症专区",
            s => Assert.Contains("[Launcher] open tel:12356", Printed(s, () => s.Do(s.Find("(web)") + " = tel:12356"))));

    [Fact]
    public void Edu36ShowsTheLocalPage() => WebDocument("36 计", "Edu36Page", "edu36", "教育 36 计");

    [Fact]
    public void BreathingStartsAndStops()
    {
        using var s = Care("呼吸放松", "BreathingPage");
        s.Do("▶ 开始");
        // A running session shows the first of four rounds and disables the start button until it
        // stops.
        Assert.Contains("第 1 / 4 轮", s.Screen);
        Assert.Contains("[▶ 开始] (disabled)", s.Screen);
        s.Do("⏹ 停下");
        Assert.Contains("停下了", s.Screen);
        // A newline is appended so the start button, with nothing after its label, also matches
        // when it is the last line of the screen.
        Assert.Contains("[▶ 开始]\n", s.Screen + "\n");
    }

    [Fact]
    public void LetterToParentsIsWrittenReadSavedAndDeleted()
    {
        using var s = Care("想对爸妈说", "LetterToParentsPage");
        Type(s, "(editor)", "妈妈，我学会骑车了");
        Assert.Contains("] 妈妈，我学会骑车了", Printed(s, () => s.Do("🔊 读给我听")));
        s.Do("💾 存起来");
        s.Do("好");
        // The saved letter must be the only one in the journal, with its text unchanged.
        Assert.Equal("妈妈，我学会骑车了", CareJournal.Letters().Single().Text);
        s.Do("🗑");
        s.Do("删掉");
        Assert.Empty(CareJournal.Letters());
        Assert.Contains("还没有写过", s.Screen);
    }

    // ---------------------------------------------------------------- 家务小英雄

    [Fact]
    public void ChoreHeroEarnsConfirmedPointsAndRedeemsAReward()
    {
        using var s = Open("家务小英雄", "ChoreHeroPage");
        // Parent mode is entered with the session PIN; task and reward editing happen there.
        s.Do("👨‍👩‍👧 家长");
        s.Do(AppSession.Pin);
        Assert.Contains("家庭积分（家长模式）", s.Screen);
        s.Do("➕ 添加自定义任务");
        s.Expect("ChoreEditPage");
        Type(s, "任务名称", "洗车");
        // The «‹积分» label locates the points field. The task is worth 20 points at hard
        // difficulty.
        Type(s, "‹积分", "20");
        s.Do("🔴 困难");
        s.Do("保存");
        s.Expect("ChoreHeroPage");
        s.Do("🎁 奖励商店");
        s.Do("➕ 添加自定义奖励");
        s.Expect("ChoreRewardEditPage");
        Type(s, "奖励名称", "棒棒糖");
        Type(s, "‹所需积分", "15");
        s.Do("保存");
        s.Expect("ChoreHeroPage");
        s.Do("🧒 我是孩子");
        s.Do("🏠 今日任务");
        // The 困难 filter lists the custom hard task. 全部 then lists every task, and 完成 is tapped
        // again on the first one shown.
        s.Do("🔴 困难");
        s.Do("✅ 完成");
        s.Do("好");
        s.Do("全部");
        s.Do("✅ 完成");
        s.Do("好");
        // Completed tasks wait for a parent, so their buttons show as pending and disabled.
        Assert.Contains("[⏳ 待确认] (disabled)", s.Screen);
        s.Do("👨‍👩‍👧 家长");
        s.Do("👎 驳回");
        s.Do("没扫干净");
        Assert.Contains("原因：没扫干净", s.Screen);
        s.Do("👍 确认");
        s.Do("好");
        // Only the confirmed task's 20 points are counted in the total; the rejected one adds
        // nothing.
        Assert.Contains("🏆 累计 20", s.Screen);
        s.Do("🧒 我是孩子");
        s.Do("🎁 奖励商店");
        s.Do("✨ 我能兑换");
        var lines = s.Screen.Split('\n');
        var candy = Array.FindIndex(lines, l => l.Contains("棒棒糖"));
        // This finds the screen line with 棒棒糖, then the first 兑换 button line after it, and taps
        // that button by its leading number.
        s.Do(lines.Skip(candy).First(l => l.Contains("[🎁 兑换]")).Trim().Split(' ')[0]);
        s.Do("好");
        Assert.Contains("🎁 已兑 15", s.Screen);
        // Points were 20 earned; redeeming the 15-point reward leaves 20 - 15 = 5 current, 20
        // total and 15 exchanged.
        Assert.Equal((5, 20, 15), (ChoreService.Store.Points.Current, ChoreService.Store.Points.Total, ChoreService.Store.Points.Exchanged));
        s.Do("📊 周报统计");
        Assert.Contains("✅ 洗车", s.Screen);
        s.Do("◀");
        // ◀ moves the weekly report back to last week, which has no check-ins, and ▶ returns to
        // this week.
        Assert.Contains("上周", s.Screen);
        Assert.Contains("这一周还没有打卡记录", s.Screen);
        s.Do("▶");
        Assert.Contains("✅ 洗车", s.Screen);
    }

    // ---------------------------------------------------------------- 特需关爱

    [Fact]
    public void SoundTreasureFindsTheSoundingCell()
    {
        using var s = Special("声音寻宝", "SoundTreasureGamePage");
        // The beep is the one two-channel tone: the ear it is heard in gives the column, its pitch the row.
        byte[]? beep = null;
        // This waits up to 5 s for a cached tone file that is stereo. In the standard 44-byte WAV
        // header, byte 22 is the channel count and the int at byte 40 is the data length. Only a
        // file whose data length matches the rest of the file counts.
        Assert.True(s.Driver.WaitUntil(() => (beep = Tones(s).Select(File.ReadAllBytes)
            .FirstOrDefault(w => w.Length > 44 && w[22] == 2 && BitConverter.ToInt32(w, 40) == w.Length - 44)) != null, TimeSpan.FromSeconds(5)), "no two-channel beep");
        // Each 16-bit stereo frame is 4 bytes, left sample first and then right, starting after
        // the header.
        var frames = Enumerable.Range(0, (beep!.Length - 44) / 4).Select(i => (L: BitConverter.ToInt16(beep, 44 + 4 * i), R: BitConverter.ToInt16(beep, 46 + 4 * i))).ToList();
        double left = frames.Sum(f => Math.Abs(f.L)), right = frames.Sum(f => Math.Abs(f.R));
        // A channel counts as dominant only if it is more than twice as loud as the other, which
        // gives column 0 (left) or column 2 (right). Anything else is the middle column 1.
        var column = left > 2 * right ? 0 : right > 2 * left ? 2 : 1;
        // Upward zero crossings of the summed channels, times 22050 frames a second, divided by
        // the frame count, give the pitch. For example, 176 crossings in 4410 frames come to 176 ×
        // 22050 / 4410 = 880 Hz.
        var hz = frames.Zip(frames.Skip(1)).Count(p => p.First.L + p.First.R < 0 && p.Second.L + p.Second.R >= 0) * 22050.0 / frames.Count;
        var cells = s.Numbers(" · ");
        // Pitch picks the row: above 1000 Hz is row 0, above 750 Hz is row 1, otherwise row 2. For
        // example, 880 Hz in the right ear gives 1 × 3 + 2 = cell 5.
        var cell = (hz > 1000 ? 0 : hz > 750 ? 1 : 2) * 3 + column;
        // It taps the next cell over first, wrapping 8 to 0, to see the retry hint. It then taps
        // the right cell.
        s.Do(cells[(cell + 1) % 9]);
        Assert.Contains("再听一听", s.Screen);
        s.Do(cells[cell]);
        Assert.True(Shows(s, "第 2 / 6 题"), s.Screen);
    }

    [Fact]
    public void SoundSequenceIsRepeatedToTheNextLevel()
    {
        using var s = Special("听音复述", "SoundSequenceGamePage");
        // The tone snapshot is taken before the game plays anything, so tones made during the
        // level count as new.
        var before = Tones(s);
        ClearLevelByTrial(s, ["[哆", "[咪", "[嗦"], "轮到你了", "第 2 / 5 关");
        Assert.Contains("记住 3 个音的顺序", s.Screen);
        PlayedNewTones(s, before);
    }

    [Fact]
    public void SoundOddOnePicksTheDifferentSound()
    {
        using var s = Special("听声辨物", "SoundOddOneGamePage");
        var before = Tones(s);
        Assert.True(Shows(s, "哪一个不一样？点一下它"), s.Screen);
        // Choices are tried in order until one is correct. The round may already have moved on by
        // the time the screen is read, so the 第 2 / 6 题 text also ends the loop.
        foreach (var pick in new[] { "第 1 个", "第 2 个", "第 3 个" })
        {
            s.Do(pick);
            if (s.Screen.Contains("✅ 对了") || s.Screen.Contains("第 2 / 6 题")) break;
        }
        Assert.True(Shows(s, "第 2 / 6 题"), s.Screen);
        PlayedNewTones(s, before);
    }

    [Fact]
    public void RhythmLightIsFollowedToTheNextLevel()
    {
        using var s = Special("节奏光影", "RhythmLightGamePage");
        ClearLevelByTrial(s, ["(tap) 1", "(tap) 2", "(tap) 3", "(tap) 4"], "该你了", "第 2 / 5 关");
    }

    [Fact]
    public void SignCardTurnsCardsAndQuizzes()
    {
        using var s = Special("手语图卡", "SignCardGamePage");
        var words = SpecialTrainingData.SignWords;
        // The card browser starts on the first sign word, and ▶/◀ step through the list.
        Assert.Contains(words[0].HandShape, s.Screen);
        s.Do("▶");
        Assert.Contains(words[1].HandShape, s.Screen);
        s.Do("◀");
        Assert.Contains(words[0].Word, s.Screen);
        s.Do("开始练一练 ▶");
        Assert.Contains("第 1 / 8 题", s.Screen);
        // The answer is the word whose hand shape the question shows.
        var answer = words.First(w => s.Screen.Contains(w.HandShape)).Word;
        // The answer button's label begins with the word and a space; Glance lets the check see
        // the ✅ feedback before the next question replaces it.
        Glance(s, s.Find("[" + answer + " "));
        Assert.Contains($"✅ 对了！就是「{answer}」", s.Screen);
        Assert.True(Shows(s, "第 2 / 8 题"), s.Screen);
    }

    [Fact]
    public void EmotionMatchNamesTheFeeling()
    {
        using var s = Special("表情配对", "EmotionMatchGamePage");
        // The correct emotion is the one whose scene text is on screen.
        var answer = SpecialTrainingData.Emotions.First(e => s.Screen.Contains(e.Scene)).Name;
        Glance(s, answer);
        Assert.Contains($"✅ 对，这是「{answer}」", s.Screen);
        Assert.True(Shows(s, "第 2 / 10 题"), s.Screen);
    }

    [Fact]
    public void SpecialParentGuideSwitchesToTheDoctorTab()
    {
        using var s = Special("家长心理守护", "SpecialParentGuidePage");
        // The first hotline appears only after switching to the 该就医 tab.
        Assert.DoesNotContain(ParentMentalHealthData.Hotlines[0], s.Screen);
        s.Do("🚨 该就医");
        Assert.Contains(ParentMentalHealthData.Hotlines[0], s.Screen);
    }

    // ---------------------------------------------------------------- the stores

    [Fact]
    public void DiaryLockChecksThePinCoolsDownAndResets()
    {
        using var s = new AppSession();
        // With no PIN set, any guess returns NotSet.
        Assert.Equal(DiaryUnlockResult.NotSet, DiaryLock.Verify("2580", out _));
        // The hint is stored trimmed, and the PIN text itself must not appear in preferences.json.
        DiaryLock.SetPin("2580", " 歌 ");
        Assert.Equal("歌", DiaryLock.Hint);
        Assert.DoesNotContain("2580", File.ReadAllText(Path.Combine(s.DataDir, "preferences.json")));
        Assert.Equal(DiaryUnlockResult.Ok, DiaryLock.Verify("2580", out _));
        int wait = 0;
        // Failures 1 to 4 lock nothing (wait 0). The fifth starts a 60 s wait, and even the right
        // PIN is refused while it runs.
        for (var i = 1; i <= 4; i++) Assert.Equal((DiaryUnlockResult.Wrong, 0), (DiaryLock.Verify("1111", out wait), wait));
        Assert.Equal((DiaryUnlockResult.Wrong, 60), (DiaryLock.Verify("1111", out wait), wait));
        Assert.Equal(DiaryUnlockResult.Locked, DiaryLock.Verify("2580", out wait));
        Assert.InRange(DiaryLock.RemainingLockSeconds, 1, 60);
        // A lockout that runs out keeps the count: the 6th and 7th failures wait 60 s, the 8th 180 s.
        foreach (var expected in new[] { 60, 60, 180 })
        {
            var state = JsonNode.Parse(Preferences.Get("diary_lock_v1", ""))!;
            // Moving the lock's end one second into the past in the stored state ends the lockout
            // without the test waiting for it.
            state["LockedUntilTicks"] = DateTime.UtcNow.AddSeconds(-1).Ticks;
            Preferences.Set("diary_lock_v1", state.ToJsonString());
            Assert.Equal((DiaryUnlockResult.Wrong, expected), (DiaryLock.Verify("1111", out wait), wait));
        }
        DiaryLock.SetPin("1357");
        // Setting a new PIN clears the failure count and any lockout.
        Assert.Equal((0, 0), (DiaryLock.Fails, DiaryLock.RemainingLockSeconds));
        Assert.Equal(DiaryUnlockResult.Ok, DiaryLock.Verify("1357", out _));
        DiaryLock.Reset();
        Assert.False(DiaryLock.IsSet);
        Assert.Equal(DiaryUnlockResult.NotSet, DiaryLock.Verify("1357", out _));
    }

    [Fact]
    public void DiaryStoreSavesSearchesAndDeletes()
    {
        using var s = new AppSession();
        var old = new DiaryEntry { Date = "2026-01-02", Time = "08:00", Title = "Kite", Body = "放风筝" };
        Assert.True(DiaryStore.Save(old));
        Assert.True(DiaryStore.Save(new DiaryEntry { Date = "2026-03-04", Time = "09:00", Title = "考试", Body = "数学" }));
        Assert.NotEmpty(old.Id);
        // A blank query returns every entry, newest date first.
        Assert.Equal(["考试", "Kite"], DiaryStore.Search(" ").Select(e => e.Title));
        // Search ignores case, and it matches the body as well as the title.
        Assert.Equal("Kite", DiaryStore.Search("kITE").Single().Title);
        Assert.Equal("考试", DiaryStore.Search("数学").Single().Title);
        old.Body = "又放风筝";
        // Saving an entry that already has an id updates it in place, so the count stays at 2.
        DiaryStore.Save(old);
        Assert.Equal((2, "又放风筝"), (DiaryStore.Count, DiaryStore.Get(old.Id)!.Body));
        DiaryStore.Delete(old.Id);
        Assert.Empty(DiaryStore.Search("风筝"));
        Assert.Equal(1, DiaryStore.Count);
    }

    [Fact]
    public void ChoreServiceCreditsConfirmedPointsOnlyAndRedeemsWhatIsAffordable()
    {
        using var s = new AppSession();
        // The store is cleared so that ChoreService.Store loads from this session's empty data
        // folder.
        var store = typeof(ChoreService).GetField("_store", BindingFlags.NonPublic | BindingFlags.Static)!;
        store.SetValue(null, null);
        var points = ChoreService.Store.Points;
        // Reward r1 costs 20 points, and the refusal message reports the shortfall.
        Assert.Equal((false, "还差 20 分才能兑换哦"), ChoreService.Redeem("r1"));
        Assert.True(ChoreService.Complete("t4"));
        // Completing a task earns nothing until a parent confirms it.
        Assert.Equal(0, points.Current);
        ChoreService.Confirm("t4");
        // A second confirm of the same task credits 0, so points are counted once.
        Assert.Equal(0, ChoreService.Confirm("t4"));
        Assert.Equal((10, 10), (points.Current, points.Total));
        ChoreService.Complete("t1");
        // A blank reason is replaced by the default rejection text.
        ChoreService.Reject("t1", " ");
        Assert.Equal((ChoreStatus.Rejected, "这次还有一点没做好"), (ChoreService.TodayRecordOf("t1")!.Status, ChoreService.TodayRecordOf("t1")!.RejectReason));
        // The rejected task added nothing, so the 10 points from t4 are still 10 short.
        Assert.Equal((false, "还差 10 分才能兑换哦"), ChoreService.Redeem("r1"));
        Assert.Equal((10, 0), (points.Current, points.Exchanged));
        ChoreService.Complete("t6");
        ChoreService.Confirm("t6");
        Assert.True(ChoreService.Redeem("r1").success);
        // t4 and t6 bring 10 + 10 = 20 points, and redeeming r1 spends them all.
        Assert.Equal((0, 20, 20), (points.Current, points.Total, points.Exchanged));
        Assert.Equal("看 30 分钟动画片", ChoreService.Store.Redemptions.Single().RewardName);
        foreach (var task in ChoreService.Store.Tasks.ToList()) ChoreService.DeleteTask(task.Id);
        // Deleting every task leaves the earned points and the redemption record in the saved
        // store.
        store.SetValue(null, null);   // read back as on the next start
        Assert.Equal((0, 20, 1), (ChoreService.Store.Tasks.Count, ChoreService.Store.Points.Total, ChoreService.Store.Redemptions.Count));
    }

    [Fact]
    public void CareJournalKeepsOneMoodADayAndTheLettersNewestFirst()
    {
        using var s = new AppSession();
        var (first, award) = CareJournal.SaveMood("sad", "");
        // The first mood of the day earns one star.
        Assert.Equal((true, 1), (first, award.Stars));
        var (again, none) = CareJournal.SaveMood("happy", "好了");
        // A second save on the same day replaces the mood and earns no star, so the earlier "sad"
        // no longer counts.
        Assert.Equal((false, 0), (again, none.Stars));
        Assert.Equal("happy", CareJournal.All().Single().MoodId);
        Assert.Equal((1, 0, 1), (CareJournal.Streak(), CareJournal.CountOf("sad"), CareJournal.CountOf("happy")));
        var week = CareJournal.Recent(7);
        // Recent(7) returns seven days, oldest first and ending today; days with no record have a
        // null entry.
        Assert.Equal((7, DateTime.Today, "happy"), (week.Count, week[^1].Date, week[^1].Entry!.MoodId));
        Assert.Null(week[0].Entry);
        // A blank letter is not added, and the text is trimmed. Letters are listed newest first.
        CareJournal.AddLetter("  ");
        CareJournal.AddLetter(" 第一句 ");
        CareJournal.AddLetter("第二句");
        Assert.Equal(["第二句", "第一句"], CareJournal.Letters().Select(l => l.Text));
        // Index 5 is out of range here and removes nothing; index 0 removes the newest letter.
        CareJournal.DeleteLetter(5);
        CareJournal.DeleteLetter(0);
        Assert.Equal("第一句", CareJournal.Letters().Single().Text);
    }
}
