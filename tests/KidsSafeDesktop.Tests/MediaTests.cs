/*
 * Drives the listen hub, the audio, video and article players, the story house and story cards,
 * and the story-weaving pages through an AppSession. It checks screen text, the player service and
 * console output from speech, share and clipboard. Online tiles stay hidden until OnlineHome turns
 * on the parent setting. The AI story tests run against ChatModel, an in-process HTTP endpoint on
 * a free loopback port that serves until disposed. It answers the model name Name with a story or
 * «好» and any other name with 404, and it records each request's Authorization header. The last
 * group calls StoryLoomEngine, StoryLoomAi and StoryLoomStore directly.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Pages;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace KidsSafeDesktop.Tests;

/// <summary>听一听 (built-in tabs), 星夜故事屋 and 无限想象 from their Home tiles, then the engine, store and players they rest on.</summary>
public class MediaTests
{
    /// <summary>Home after the parent has turned on 允许在线内容 in the dashboard (听一听 and 星夜故事屋 need it).</summary>
    private static AppSession OnlineHome(string tile, string page)
    {
        var s = AppSession.AtHome();
        // The tile must be absent before the setting is turned on, showing that it is gated by it.
        Assert.DoesNotContain(tile, s.Screen);
        s.OpenParentDashboard();
        // The switch is the control numbered one after the 宝宝听 · 宝宝看 label.
        s.Do(int.Parse(s.Find("宝宝听 · 宝宝看")) + 1 + " = on");
        s.Do("💾 保存设置");
        s.Expect("HomePage");
        s.Do(tile);
        s.Expect(page);
        return s;
    }

    /// <summary>
    /// Polls the screen every 50 ms and returns false on timeout, leaving the assertion to the
    /// caller.
    /// </summary>
    private static bool Until(AppSession s, string text, double seconds = 5)
    {
        var clock = Stopwatch.StartNew();
        while (!s.Screen.Contains(text))
        {
            if (clock.Elapsed.TotalSeconds > seconds) return false;
            Thread.Sleep(50);
        }
        return true;
    }

    /// <summary>What the host printed (speech, share, clipboard) while the action ran, waiting until «expect» shows up.</summary>
    private static string Said(Action act, string expect)
    {
        var was = Console.Out;
        var said = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(said));
        try
        {
            // After the action, this polls the captured output for up to 8 s. An empty «expect» is
            // contained in any string, so the capture ends at once, which suits actions that do
            // their own waiting.
            act();
            var clock = Stopwatch.StartNew();
            while (!said.ToString().Contains(expect) && clock.Elapsed < TimeSpan.FromSeconds(8)) Thread.Sleep(50);
        }
        finally { Console.SetOut(was); }
        // A missing expected line fails the test even though the wait has timed out.
        Assert.Contains(expect, said.ToString());
        return said.ToString();
    }

    private static readonly string[] Songs = ["小星星", "两只老虎", "生日快乐", "铃儿响叮当", "新年好", "玛丽有只小羊", "伦敦大桥", "小蜜蜂"];

    /// <summary>
    /// The hub, for the audio player: its CD spins while a song plays, which keeps the host from
    /// settling, so commands wait at most a moment (the packaged songs last one second each).
    /// </summary>
    private static AppSession Player()
    {
        var s = OnlineHome("听一听", "MediaHubPage");
        // Without this cap each command would wait for the host to settle, and a spinning CD keeps
        // it busy.
        s.Driver.MaxWait = TimeSpan.FromSeconds(0.6);
        return s;
    }

    /// <summary>The song the audio player shows in its title.</summary>
    private static string Song(AppSession s) => Regex.Match(s.Screen, @"🎵 (\S+)").Groups[1].Value;

    private static void Type(AppSession s, string field, string text) => s.Do(s.Find(field) + " = " + text);

    // ---------- 听一听 ----------

    [Fact]
    public void ListenTabPlaysASongWithPauseSeekSkipAndPlaylist()
    {
        using var s = Player();
        var player = s.Get<IAudioPlayerService>();
        s.Do("小星星");
        s.Expect("AudioPlayerPage");
        // The player may already have moved on to a later song.
        s.Do("⏸");
        Assert.Contains("[▶️]", s.Screen);
        Assert.False(player.IsPlaying);
        // The song that is current after the pause is located in the packaged order, so ⏭ and ⏮
        // are checked against its neighbours.
        var at = Array.IndexOf(Songs, Song(s));
        Type(s, "(slider)", "0.5");
        // The slider is in seconds, so 0.5 puts playback half-way through a one-second song.
        Assert.InRange(player.PositionSeconds, 0.45, 0.55);
        s.Do("⏭");
        Assert.True(player.IsPlaying);
        s.Do("⏸");
        Assert.Equal(Songs[at + 1], Song(s));
        s.Do("⏮");
        Assert.Equal(Songs[at], Song(s));
        s.Do("📜");
        Assert.Contains("播放列表（8）", s.Screen);
        s.Do(s.Find("· 伦敦大桥"));
        // Tapping a playlist entry switches the title to that song.
        Assert.True(Until(s, "🎵 伦敦大桥"));
        // Back on the hub the mini player offers the song again.
        s.Do("← 返回");
        s.Expect("MediaHubPage");
        s.Do("已暂停");
        s.Expect("AudioPlayerPage");
    }

    [Fact]
    public void AudioPlayerMovesOnAtTrackEndStopsAfterTheLastAndLoopsAmbientSounds()
    {
        using var s = Player();
        var player = s.Get<IAudioPlayerService>();
        // A page left behind (here a story read aloud) must not move on when the next song ends.
        s.Do("不挑食的小狮子");
        s.Do("← 返回");
        // The packaged songs last one second each.
        var offUi = false;
        var said = Said(() =>
        {
            s.Do("伦敦大桥");
            // The CD and the rest of the page change on the UI thread, also when a song's end moves on.
            s.Driver.OnUi(() =>
            {
                var page = s.Driver.CurrentPage!;
                // Dispatcher.IsDispatchRequired is true when the cover changes off the UI thread,
                // and OR-ing keeps any such case recorded.
                page.FindByName<View>("CdCover").PropertyChanged += (_, _) => offUi |= page.Dispatcher.IsDispatchRequired;
            });
            // 伦敦大桥 should move on to 小蜜蜂, the last song. The extra 1.5 s gives playback time to
            // stop at the end of the list.
            Assert.True(Until(s, "🎵 小蜜蜂", 4)); Thread.Sleep(1500);
        }, "");
        Assert.False(offUi);
        // No speech for 爱帮忙的小星星 may be printed while the songs move on after the story page was
        // left.
        Assert.DoesNotContain("爱帮忙的小星星", said);
        Assert.Contains("🎵 小蜜蜂", s.Screen);
        Assert.Contains("[▶️]", s.Screen);
        Assert.False(player.IsPlaying);
        s.Do("← 返回");
        s.Do("轻柔雨声");
        Assert.Contains("🔁 循环播放中", s.Screen);
        // The sleep outlasts a one-second packaged track, so a looping sound must still be playing
        // afterwards.
        Thread.Sleep(2500);
        Assert.Contains("🌙 轻柔雨声", s.Screen);
        Assert.Contains("[⏸]", s.Screen);
        Assert.True(player.IsPlaying);
    }

    [Fact]
    public void SpeechItemsAreReadToTheEndAndThenOfferPlayAgain()
    {
        using var s = OnlineHome("听一听", "MediaHubPage");
        Said(() => s.Do("不挑食的小狮子"), "小朋友，你今天有没有尝一口新的蔬菜呢？");
        s.Expect("AudioPlayerPage");
        // Speech items count sentences, and after the last one the play button returns.
        Assert.True(Until(s, "第 11 / 11 句"));
        Assert.True(Until(s, "[▶️]"));
    }

    [Fact]
    public void WatchTabNarratesAVideoThatHasNoFile()
    {
        using var s = OnlineHome("听一听", "MediaHubPage");
        s.Do("📺 看");
        s.Do("早睡早起身体棒");
        s.Expect("VideoPlayerPage");
        Assert.DoesNotContain("看视频", s.Screen);
        // A video with no file plays its narration instead, and the button returns when the
        // narration ends.
        Said(() => s.Do("▶️ 听讲解"), "睡得香，第二天就有精神，长得又快又高。");
        Assert.True(Until(s, "[▶️ 听讲解]"));
    }

    [Fact]
    public void ReadTabReadsAnArticleAloud()
    {
        using var s = OnlineHome("听一听", "MediaHubPage");
        s.Do("📖 阅");
        s.Do("过马路看红绿灯");
        s.Expect("ArticleReaderPage");
        Assert.Contains("#安全", s.Screen);
        Said(() => s.Do("🔊 读给小朋友"), "大手拉小手，跟着爸爸妈妈一起走最安全。");
        Assert.True(Until(s, "[🔊 读给小朋友]"));
    }

    // ---------- 星夜故事屋 ----------

    [Fact]
    public void StoryHouseFiltersByCategorySearchAndFavourites()
    {
        using var s = OnlineHome("星夜故事屋", "StoryHousePage");
        s.Do("寓言");
        Assert.Contains("共 3 个故事", s.Screen);
        // The search narrows the 寓言 category from 3 stories to 1.
        Type(s, "(entry)", "小马");
        Assert.Contains("共 1 个故事", s.Screen);
        s.Do("小马过河");
        s.Expect("StoryPlayerPage");
        s.Do("☆");
        Assert.Contains("[⭐]", s.Screen);
        s.Do("back");
        s.Expect("StoryHousePage");
        Type(s, "(entry)", "");
        s.Do("✨ 全部");
        s.Do("☆");
        // With 全部 chosen, ☆ filters to favourites, leaving only the story starred above.
        Assert.Contains("我的收藏 · 1 个故事", s.Screen);
        Assert.DoesNotContain("龟兔赛跑", s.Screen);
    }

    [Fact]
    public void StoryPlayerReadsPausesStopsInTheChosenVoiceAndTimesSleep()
    {
        using var s = OnlineHome("星夜故事屋", "StoryHousePage");
        s.Do("小星星的故事");
        s.Expect("StoryPlayerPage");
        s.Do("🧓 慈祥爷爷");
        Assert.Contains("低沉缓慢", s.Screen);
        s.Do("🐢 慢速");
        // The grandfather voice at slow speed prints its pitch with each spoken line.
        Said(() => s.Do("▶ 播放"), "pitch 0.84] 在很高很高的夜空里");
        Assert.Contains("正在读 · 第", s.Screen);
        s.Do("⏸ 暂停");
        Assert.Contains("已暂停 · 第", s.Screen);
        s.Do("▶ 继续");
        Assert.Contains("正在读 · 第", s.Screen);
        s.Do("📤 把故事做成图片卡");
        s.Do("back");
        Assert.DoesNotContain("[▶ 播放] (disabled)", s.Screen);
        s.Do("⏹ 停止");
        Assert.Contains("准备朗读", s.Screen);
        s.Do("5 分钟");
        // Right after a five-minute timer starts, the countdown shows 4:5x.
        Assert.Matches(@"🌙 剩 4:5\d", s.Screen);
        s.Do("关闭");
        Assert.DoesNotContain("🌙 剩", s.Screen);
        s.Do("🐇 稍快");
        s.Do("▶ 播放");
        // A full reading at the faster speed ends with the star award and the paragraph count.
        Assert.True(Until(s, "+2 颗星星", 10));
        Assert.Contains("读完了 · 共 6 段", s.Screen);
    }

    [Fact]
    public void StoryCardSharesAPngAndCopiesTheText()
    {
        using var s = OnlineHome("星夜故事屋", "StoryHousePage");
        s.Do("小星星的故事");
        s.Do("📤 把故事做成图片卡");
        s.Expect("StoryCardPage");
        var said = Said(() => s.Do("📤 分享图片"), "[Share] 小星星的故事: file ");
        Assert.True(Until(s, "发出去啦 🌙"));
        var png = Regex.Match(said, @"file (\S+\.png)").Groups[1].Value;
        // A real PNG starts with 0x89 followed by the letters P, N and G.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(png)[..4]);
        s.Do("📋 复制文字");
        Assert.Contains("文字已复制", s.Screen);
        // The clipboard is read on the UI thread.
        var copied = s.OnUi(() => Clipboard.Default.GetTextAsync().Result);
        Assert.StartsWith("小星星的故事", copied);
        Assert.Contains("🌱 月亮妈妈的爱", copied);
    }

    // ---------- 无限想象 ----------

    [Fact]
    public void StoryLoomWritesReadsSavesOpensAndDeletesAStory()
    {
        using var s = AppSession.AtHome();
        s.Do("无限想象");
        s.Expect("StoryLoomPage");
        s.Do("🐰 小兔子");
        s.Do("🌳 森林");
        s.Do("✨ 生成");
        // Without a model set up, the story comes from the built-in template.
        Assert.True(Until(s, "内置模板", 10));
        Assert.Contains("小兔子在森林", s.Screen);
        Said(() => s.Do("🔊 读一读"), "晚安，明天见。");
        s.Do("⭐ 收藏");
        s.Do("📚 故事库");
        Assert.Contains("共 1 个故事", s.Screen);
        s.Do("小兔子和");
        s.Expect("StoryLoomViewPage");
        Said(() => s.Do("🔊 读一读"), "小兔子在森林有个安静的休息角落");
        // The delete confirmation is answered in advance.
        s.Driver.QueueAnswer("删除");
        s.Do("🗑 删除");
        s.Expect("StoryLoomPage");
        Assert.Contains("生成一个故事，点「⭐ 收藏」就会飞到这里", s.Screen);
        s.Do("🌱 成长");
        var radar = s.OnUi(() => (LoomRadarDrawable)((StoryLoomPage)s.Driver.CurrentPage!).FindByName<GraphicsView>("RadarView").Drawable);
        // The growth radar is read from the page's drawable after one story has been written and
        // saved.
        Assert.Equal(6, radar.Values["imagination"]);
        Assert.Contains("灵感火花：抓到了：小兔子 · 森林", s.Screen);
    }

    [Fact]
    public void StoryLoomAiSettingsNeedThePinThenTestAndWriteThroughTheModel()
    {
        using var model = new ChatModel();
        using var s = AppSession.AtHome();
        s.Do("无限想象");
        s.Do("🌱 成长");
        // A wrong PIN, answered and dismissed in advance, must leave the user on the story page.
        s.Driver.QueueAnswer("0000", "好");
        s.Do("设置");
        s.Expect("StoryLoomPage");
        s.Driver.QueueAnswer(AppSession.Pin);
        s.Do("设置");
        s.Expect("StoryLoomAiPage");
        s.Do(s.Find("(switch)") + " = on");
        var entries = s.Numbers("(entry)");
        // The first entry takes the endpoint's base URL and the second the model name.
        s.Do($"{entries[0]} = {model.BaseUrl}");
        s.Do($"{entries[1]} = {ChatModel.Name}");
        s.Do("🔌 测试连接");
        // The connection test gets «好», because ChatModel writes a story only when the request
        // mentions "paras".
        Assert.True(Until(s, "连接成功 ✅ story-loom-local：好"));
        s.Do("💾 保存");
        Assert.Contains("已保存 ✅ 下次生成会优先用大模型", s.Screen);
        s.Do("关闭");
        s.Expect("StoryLoomPage");
        Assert.Contains("已开启 · story-loom-local", s.Screen);
        s.Do("🌙 共创");
        Type(s, "(entry)", "小熊想去看星星");
        // With the model saved and switched on, a co-written story comes from it and is marked AI
        // 编写.
        Assert.True(Until(s, "AI 编写", 10));
        Assert.Contains("小熊想去看星星", s.Screen);
    }

    // ---------- rules underneath ----------

    [Fact]
    public void EngineWritesFromTheChildsWordsAndParsesOnlyAWholeModelReply()
    {
        var idea = StoryLoomEngine.Rectify(StoryLoomEngine.ExtractKeys("小兔子怕黑，想听故事"));
        Assert.Equal(("小兔子", "怕黑"), (idea.Role, idea.Emotion));
        var story = StoryLoomEngine.BuildTemplate(idea);
        Assert.Equal("小兔子认出了夜里的影子", story.Title);
        Assert.Equal(4, story.Paragraphs.Count);
        // Only what the child said goes to the model; the filled-in defaults stay out.
        var user = StoryLoomEngine.BuildAiMessages(idea, "小兔子怕黑")[1].content;
        Assert.Contains("- 主角：小兔子", user);
        Assert.Contains("孩子说：「小兔子怕黑」", user);
        Assert.DoesNotContain("神奇伙伴", user);

        // The model's JSON is wrapped in chat text and a json code fence, and the parser must
        // still find it.
        var reply = "好的，故事如下：\n```json\n" + ChatModel.Story("小兔子怕黑", 4) + "\n```";
        var parsed = StoryLoomEngine.ParseAiJson(reply)!;
        Assert.True(parsed.IsAi);
        Assert.Equal("星星夜的小心愿", parsed.Title);
        Assert.Contains("小兔子怕黑", parsed.Paragraphs[0]);
        // Plain text with no JSON throws, and so does a reply with three paragraphs instead of
        // four.
        Assert.ThrowsAny<JsonException>(() => StoryLoomEngine.ParseAiJson("抱歉，我写不出来"));
        Assert.Throws<InvalidOperationException>(() => StoryLoomEngine.ParseAiJson(ChatModel.Story("小兔子怕黑", 3)));
    }

    [Fact]
    public async Task StoryLoomAiFallsBackOnEveryFailureAndSendsTheKey()
    {
        using var model = new ChatModel();
        using var s = new AppSession();
        var idea = StoryLoomEngine.Rectify(StoryLoomEngine.ExtractKeys("小狐狸下雪了"));
        await StoryLoomAi.SaveAsync(true, model.BaseUrl, "", "");
        // An empty model name leaves the AI not ready, even when it is switched on.
        Assert.False(await StoryLoomAi.ReadyAsync());
        await StoryLoomAi.SaveAsync(true, model.BaseUrl + "/", "no-such-model", " sk-test ");
        Assert.True(await StoryLoomAi.ReadyAsync());
        // The unknown model name gets 404 from ChatModel, and the key is sent trimmed as a Bearer
        // token.
        Assert.Equal((false, "连接失败 ❌ HTTP 404"), await StoryLoomAi.TestAsync());
        Assert.Equal("Bearer sk-test", model.LastAuthorization);
        await StoryLoomAi.SaveAsync(true, model.BaseUrl, ChatModel.Name, "");
        var (story, error) = await StoryLoomAi.GenerateAsync(idea, "小狐狸下雪了");
        // With an empty key, no Authorization header is sent.
        Assert.Null(model.LastAuthorization);
        Assert.Null(error);
        Assert.Contains("小狐狸下雪了", story!.FullText);
        // A broken model replies with plain text instead of story JSON, and the call returns no
        // story and an error message.
        model.Broken = true;
        (story, error) = await StoryLoomAi.GenerateAsync(idea, "小狐狸下雪了");
        Assert.Null(story);
        Assert.NotNull(error);
        await StoryLoomAi.SaveAsync(false, model.BaseUrl, ChatModel.Name, "");
        Assert.False(await StoryLoomAi.ReadyAsync());
    }

    [Fact]
    public void StoryLoomStoreKeepsEachStoryOnceAndForgetsADeletedOne()
    {
        using var s = new AppSession();
        StoryLoomStore.Load();
        var story = StoryLoomEngine.BuildTemplate(StoryLoomEngine.Rectify(StoryLoomEngine.ExtractKeys("小狐狸")));
        Assert.True(StoryLoomStore.AddStory(story));
        // Adding the same story a second time is refused.
        Assert.False(StoryLoomStore.AddStory(story));
        StoryLoomStore.Load();
        var saved = Assert.Single(StoryLoomStore.Library);
        Assert.Equal((story.Title, story.FullText), (saved.Title, saved.Text));
        StoryLoomStore.RemoveStory(saved);
        StoryLoomStore.Load();
        Assert.Empty(StoryLoomStore.Library);
        // The newest 30 are kept.
        for (var i = 0; i < 31; i++) StoryLoomStore.AddStory(new LoomStory { Title = "故事" + i, Paragraphs = ["第" + i + "段"] });
        StoryLoomStore.Load();
        Assert.Equal(30, StoryLoomStore.Library.Count);
        Assert.Equal("故事30", StoryLoomStore.Library[0].Title);
        Assert.DoesNotContain(StoryLoomStore.Library, x => x.Title == "故事0");
    }

    /// <summary>
    /// An OpenAI-style chat/completions endpoint on 127.0.0.1 that answers from the request's
    /// messages: a story request gets a four-paragraph story about the child's words, anything else «好».
    /// </summary>
    private sealed class ChatModel : IDisposable
    {
        public const string Name = "story-loom-local";
        private readonly HttpListener _http = new();

        public ChatModel()
        {
            // Binding to port 0 gets a free loopback port. The listener is stopped, and the port
            // number is reused for HttpListener.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/v1";
            _http.Prefixes.Add(BaseUrl + "/");
            _http.Start();
            _ = Task.Run(ServeAsync);
        }

        public string BaseUrl { get; }
        public bool Broken { get; set; }
        public string? LastAuthorization { get; private set; }

        /// <summary>
        /// Builds the story JSON the model returns: a four-step outline, a title, a mood and
        /// «paragraphs» entries that each repeat the child's wish. Relaxed escaping leaves the
        /// Chinese text unescaped.
        /// </summary>
        public static string Story(string wish, int paragraphs) => new JsonObject
        {
            ["outline"] = new JsonArray("想着心愿睡不着", "伙伴来了", "一起做到了", "安心睡着"),
            ["title"] = "星星夜的小心愿",
            ["mood"] = "星夜",
            ["paras"] = new JsonArray(Enumerable.Range(1, paragraphs)
                .Select(i => (JsonNode)$"第{i}段：孩子说「{wish}」，小伙伴轻轻地陪着，一起慢慢完成了这个心愿。").ToArray()),
        }.ToJsonString(new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

        private async Task ServeAsync()
        {
            while (_http.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once Dispose closes the listener, which ends the loop.
                try { ctx = await _http.GetContextAsync(); }
                catch (Exception) { return; }
                LastAuthorization = ctx.Request.Headers["Authorization"];
                var body = JsonNode.Parse(await new StreamReader(ctx.Request.InputStream).ReadToEndAsync())!;
                // Only the last user message is read. The wish comes from its 孩子说：「…」 part and is
                // empty if that part is missing.
                var user = body["messages"]!.AsArray().Last(m => (string?)m!["role"] == "user")!["content"]!.ToString();
                var wish = Regex.Match(user, "孩子说：「(.*?)」").Groups[1].Value;
                string reply = Broken ? "今晚不讲故事啦" : user.Contains("\"paras\"") ? Story(wish, 4) : "好";
                // A request for any model other than Name gets an error object with status 404,
                // whatever the reply text.
                var json = (string?)body["model"] == Name
                    ? new JsonObject { ["choices"] = new JsonArray(new JsonObject { ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = reply } }) }
                    : new JsonObject { ["error"] = new JsonObject { ["message"] = "model_not_found" } };
                ctx.Response.StatusCode = (string?)body["model"] == Name ? 200 : 404;
                var bytes = Encoding.UTF8.GetBytes(json.ToJsonString());
                ctx.Response.ContentType = "application/json";
                await ctx.Response.OutputStream.WriteAsync(bytes);
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// Closing the listener stops ServeAsync and frees the port.
        /// </summary>
        public void Dispose() => _http.Close();
    }
}
