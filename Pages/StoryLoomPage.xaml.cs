using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace KidsSafeDesktop.Pages;

/// <summary>
///   魔法共创页：灵感芯片、五步共创流水线、故事库与成长数据。
/// </summary>
public partial class StoryLoomPage : ContentPage
{
    /// <summary>
    /// At most six chips can be picked at once; the seventh tap is refused with a toast instead of
    /// replacing an older pick.
    /// </summary>
    const int MaxPicked = 6;
    const int DailyStarCap = 3;
    const int StarsPerStory = 2;

    readonly List<LoomChip> _picked = new();
    readonly List<Label> _paraLabels = new();
    readonly Dictionary<string, (Label Label, Label Verdict, Frame Frame)> _rows = new();
    readonly LoomRadarDrawable _radar = new();

    CancellationTokenSource? _ttsCts;
    LoomStory? _story;
    bool _busy;
    bool _speaking;
    bool _revealing;

    public StoryLoomPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        StoryLoomStore.Load();

        RadarView.Drawable = _radar;
        BuildChips();
        RenderPicked();
        RenderLibrary();
        RenderGrowth();
        UpdateStars();
        SetGreeting();
        UpdateAiStatus();

        ReadBtn.IsEnabled = false;
        SaveBtn.IsEnabled = false;
        VoiceBtn.IsVisible = VoiceInput.IsSupported;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        UpdateStars();
        UpdateAiStatus();
        RenderLibrary();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        StopTts();
    }

    async void OnBack(object? sender, EventArgs e)
    {
        StopTts();
        await Navigation.PopAsync();
    }

    void SetGreeting()
    {
        int hour = DateTime.Now.Hour;
        // Hours 0 to 4 fall through every check and show the late-night greeting.
        string period = hour >= 5 && hour < 11 ? "早上好" : hour >= 11 && hour < 18 ? "下午好" : hour >= 18 ? "晚上好" : "夜深了";
        GreetLabel.Text = period + "，小星 🌟";
    }

    // MARK: - 星星

    void UpdateStars()
    {
        StarLabel.Text = $"⭐ {StarCenter.Total}";
    }

    void UpdateAiStatus()
    {
        bool on = StoryLoomAi.Enabled;
        AiStatusLabel.Text = on ? "已开启 · " + StoryLoomAi.Model : "未开启 · 用内置模板写故事";
        AiStatusLabel.TextColor = on ? Color.FromArgb("#34C759") : Color.FromArgb("#7C86B8");
    }

    // MARK: - 分页

    void OnTabCreative(object? sender, EventArgs e) => SwitchTab(0);
    void OnTabLibrary(object? sender, EventArgs e) => SwitchTab(1);
    void OnTabGrowth(object? sender, EventArgs e) => SwitchTab(2);

    void SwitchTab(int index)
    {
        CreativeScroll.IsVisible = index == 0;
        LibraryScroll.IsVisible = index == 1;
        GrowthScroll.IsVisible = index == 2;
        StyleTab(TabCreative, index == 0);
        StyleTab(TabLibrary, index == 1);
        StyleTab(TabGrowth, index == 2);
        // Library and growth are rebuilt each time their tab is shown, so they reflect saves and
        // runs made since.
        if (index == 1) RenderLibrary();
        if (index == 2) RenderGrowth();
        // Leaving the create tab stops reading aloud so speech does not go on behind another tab.
        if (index != 0) StopTts();
    }

    static void StyleTab(Button b, bool on)
    {
        b.BackgroundColor = on ? Color.FromArgb("#2A3568") : Colors.Transparent;
        b.TextColor = on ? Color.FromArgb("#FFE9A8") : Color.FromArgb("#AAB2D8");
    }

    // MARK: - 灵感芯片

    void BuildChips()
    {
        // Guards against adding the chip buttons twice if this is called again.
        if (ChipBar.Children.Count > 0) return;
        foreach (var chip in StoryLoomCatalog.Chips)
        {
            var b = new Button
            {
                Text = chip.Emoji + " " + chip.Text,
                FontSize = 12.5,
                HeightRequest = 34,
                Padding = new Thickness(12, 0),
                CornerRadius = 17,
                BackgroundColor = Color.FromArgb("#1C244E"),
                TextColor = Color.FromArgb("#C9D2F5"),
                BorderColor = Color.FromArgb("#2A3568"),
                BorderWidth = 1,
                BindingContext = chip,
            };
            b.Clicked += OnChipClicked;
            ChipBar.Children.Add(b);
        }
    }

    void OnChipClicked(object? sender, EventArgs e)
    {
        if (sender is not Button b || b.BindingContext is not LoomChip chip) return;
        // Chips are matched by Text, not by reference, so two chips with the same text count as
        // one selection.
        var existing = _picked.FirstOrDefault(p => p.Text == chip.Text);
        if (existing != null)
        {
            // 再点已选中的芯片 → 取消选中
            _picked.Remove(existing);
            b.BackgroundColor = Color.FromArgb("#1C244E");
            b.TextColor = Color.FromArgb("#C9D2F5");
            RenderPicked();
            return;
        }
        if (_picked.Count >= MaxPicked)
        {
            Buzz("灵感太多啦，先放下一个 🎈");
            return;
        }
        _picked.Add(chip);
        b.BackgroundColor = Color.FromArgb("#3A3070");
        b.TextColor = Color.FromArgb("#FFE9A8");
        RenderPicked();
    }

    void RenderPicked()
    {
        PickedBar.Children.Clear();
        // Iterates over a copy because tap handlers created here remove items from the list.
        foreach (var p in _picked.ToList())
        {
            var tag = new Border
            {
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 14 },
                Stroke = Color.FromArgb("#4A3C86"),
                BackgroundColor = Color.FromArgb("#3A3070"),
                Padding = new Thickness(10, 5),
                Margin = new Thickness(0, 0, 8, 8),
                Content = new Label { Text = p.Emoji + " " + p.Text + " ✕", FontSize = 12, TextColor = Color.FromArgb("#FFE9A8") },
            };
            var tap = new TapGestureRecognizer();
            // Removing from the picked bar must also reset the matching chip button, or the button
            // would still look selected while absent from the list.
            tap.Tapped += (_, _) => { _picked.Remove(p); RenderPicked(); SyncChipVisual(p.Text); };
            tag.GestureRecognizers.Add(tap);
            PickedBar.Children.Add(tag);
        }
        PickedBar.IsVisible = _picked.Count > 0;
    }

    void SyncChipVisual(string text)
    {
        foreach (var v in ChipBar.Children)
        {
            if (v is not Button b || b.BindingContext is not LoomChip chip) continue;
            if (chip.Text != text) continue;
            b.BackgroundColor = Color.FromArgb("#1C244E");
            b.TextColor = Color.FromArgb("#C9D2F5");
        }
    }

    // MARK: - 共创流水线

    async void OnWishCompleted(object? sender, EventArgs e) => await RunAsync();
    async void OnGenerate(object? sender, EventArgs e) => await RunAsync();

    async void OnVoice(object? sender, EventArgs e)
    {
        if (_busy) return;
        if (!VoiceInput.IsSupported)
        {
            await DisplayAlert("这台设备没有语音识别", "直接打字也一样可以编故事。", "好");
            return;
        }
        if (!VoiceInput.Enabled)
        {
            // 语音识别需要先取得家长许可
            if (!await DisplayAlert("先问问家长", "语音输入会把你说的话交给手机自带的语音识别来听写。\n\n它不会上传到我们的服务器，但麦克风这件事需要家长点头。", "叫家长来", "先算了")) return;
            var settings = ServiceProvider.Get<ISettingsService>();
            if (settings.HasPin)
            {
                var pin = await DisplayPromptAsync("家长验证", "请输入家长密码", "确定", "取消", "家长密码", maxLength: 8, keyboard: Keyboard.Numeric);
                if (pin == null) return;
                if (!settings.VerifyPin(pin)) { await DisplayAlert("密码不对", "再试一次吧。", "好"); return; }
            }
            // Once enabled, later taps go straight to listening without asking again.
            VoiceInput.Enabled = true;
        }

        VoiceBtn.IsEnabled = false;
        VoiceBtn.Text = "…";
        try
        {
            string spoken = await VoiceInput.ListenAsync("说出你想听的故事");
            // Blank recognition leaves the wish text unchanged and starts no story.
            if (string.IsNullOrWhiteSpace(spoken)) { Buzz("没听清，再说一次吧 🎤"); return; }
            WishEntry.Text = spoken;
            await RunAsync();
        }
        catch (Exception) { Buzz("语音没成功，可以直接打字"); }
        finally { VoiceBtn.IsEnabled = true; VoiceBtn.Text = "🎤"; }
    }

    /// <summary>流水线按 1 灵感 → 2 场景 → 3 向导 → 4 润色 → 5 记录 顺序投递。</summary>
    async Task RunAsync()
    {
        // The busy flag guards against Enter, the Generate button and voice input all starting a
        // run at once; it is cleared only in finally.
        if (_busy) return;
        string wish = (WishEntry.Text ?? "").Trim();
        // Needs either a non-blank wish or at least one picked chip; otherwise nothing runs and no
        // record is written.
        if (wish.Length == 0 && _picked.Count == 0) { Buzz("说点什么，或点个小元素吧 🌙"); return; }
        _busy = true;
        GenerateBtn.IsEnabled = false;
        ReadBtn.IsEnabled = false;
        SaveBtn.IsEnabled = false;
        StoryCard.IsVisible = false;
        StopTts();
        try
        {
            // 用户原话里抽到什么留什么，没抽到的才用小元素：随手点点不会挡住想说的话
            var idea = wish.Length > 0 ? StoryLoomEngine.ExtractKeys(wish) : new LoomIdea();
            // Words pulled from the wish win over chips. A chip only fills a group the wish left
            // empty, and only the first picked chip of that group is used.
            foreach (var (key, _) in StoryLoomCatalog.Lex)
            {
                if (idea.Has(key)) continue;
                var chip = _picked.FirstOrDefault(p => p.Group == key);
                if (chip != null) idea.Set(key, NormalizeChipWord(key, chip.Text));
            }
            // Rectify runs after chips are merged, so it sees the final set of keys rather than
            // only what the wish produced.
            StoryLoomEngine.Rectify(idea);
            idea.Wish = wish.Length > 0 ? wish : null;
            idea.Topic = StoryLoomEngine.TopicOf(wish, idea);
            StoryLoomStore.PushRecord("child", wish.Length > 0 ? "（" + wish + "）" : "我想用这些元素编故事。");

            // The AI request starts here, before the pipeline rows animate, so the network call
            // overlaps the spark and scene delays; it is awaited only at the guide step.
            bool useAi = await StoryLoomAi.ReadyAsync();
            // When AI is off, a completed task with a null story stands in, so the guide step can
            // fall through to the template without a separate branch.
            var aiTask = useAi ? StoryLoomAi.GenerateAsync(idea, idea.Wish) : Task.FromResult<(LoomStory? Story, string? Error)>(default);

            BuildPipeline();

            // ① 灵感
            await StepAsync("spark", 620, () =>
            {
                string topicLine = idea.Topic == null
                    ? $"{idea.Role}和{idea.Creature}的{StoryLoomEngine.MoodOf(idea)}"
                    : idea.Role + "与『" + idea.Topic + "』的奇妙夜";
                string body = (idea.Topic == null ? "" : "抓到了你的心愿「" + idea.Topic + "」！")
                    + "抓到了：" + string.Join(" · ", new[] { idea.Role, idea.Scene, idea.Item, idea.Creature }.Where(s => !string.IsNullOrEmpty(s)));
                StoryLoomStore.PushRecord("spark", body + "。主题：《" + topicLine + "》");
                return body;
            });

            // ② 场景
            await StepAsync("scene", 620, () =>
            {
                string body = "场景：" + idea.Scene + "，" + idea.Weather + (string.IsNullOrEmpty(idea.Sound) ? "" : "，" + idea.Sound) + "。围绕同一个心愿展开故事。";
                StoryLoomStore.PushRecord("scene", body);
                return body;
            });

            // ③ 创作向导
            SetRowBusy("guide", useAi ? "🧭 创作向导 正在编排情节逻辑…" : "🧭 创作向导 正在…");
            LoomStory? story = null;
            string? aiError = null;
            if (useAi)
            {
                var res = await aiTask;
                story = res.Story;
                aiError = res.Error;
            }
            // Any AI failure or empty result leaves story null, and the built-in template takes
            // over; from here on story is never null.
            if (story == null) story = StoryLoomEngine.BuildTemplate(idea); // 内置降级

            // The delay is shorter on the AI path because the wait for the response has already
            // taken time.
            await Task.Delay(useAi ? 240 : 700);
            string guideBody = story.Outline.Count > 0
                ? "逻辑线：" + string.Join(" → ", story.Outline.Take(4))
                : "先遇见小动静，再勇敢帮忙，最后安心入睡——结构排好了。";
            StoryLoomStore.PushRecord("guide", guideBody);
            SetRowDone("guide", guideBody);

            // ④ 润色
            await StepAsync("polish", 560, () =>
            {
                string body = "润色完成，语气更温柔：以「" + story.Mood + "」收束，落到暖暖的睡意上。";
                StoryLoomStore.PushRecord("polish", body);
                return body;
            });

            // ⑤ 天赋瞭望（记录天赋，不输出“低于同龄人”）
            SetRowBusy("talent", "🔭 天赋瞭望 正在归档…");
            await Task.Delay(600);
            StoryLoomStore.Bump(story);
            string used = string.Join("、", new[] { idea.Role, idea.Creature, idea.Emotion }.Where(s => !string.IsNullOrEmpty(s)));
            string talentBody = "记录：采纳了「" + used + "」等灵感，写入成长星图。";
            StoryLoomStore.PushRecord("talent", talentBody);
            SetRowDone("talent", "潜能已更新：想象力 +1 · 词汇 +1 · 表达 +1");
            await Task.Delay(260);

            // 呈现故事卡
            _story = story;
            RenderStory(story, story.IsAi);

            AwardStars(story);

            // The toast only appears when AI was tried and reported an error; a template story
            // produced with AI off stays silent.
            if (aiError != null && useAi) Buzz("大模型没接通，已用内置模板写完这个故事");
            RenderGrowth();
            UpdateStars();
        }
        catch (Exception) { Buzz("故事创作遇到问题，请再试一次"); }
        finally { _busy = false; GenerateBtn.IsEnabled = true; }
    }

    /// <summary>把「汪汪」归一成目录里的「狗狗」，方便后面算相关度。</summary>
    static string NormalizeChipWord(string group, string chipText)
    {
        // For a group missing from Lex, the default tuple gives a null list, and the chip text is
        // returned unchanged.
        var cat = StoryLoomCatalog.Lex.FirstOrDefault(x => x.Item1 == group).Item2;
        if (cat == null) return chipText;
        foreach (var (word, _) in cat)
            if (word.Contains(chipText, StringComparison.Ordinal) || chipText.Contains(word, StringComparison.Ordinal)) return word;
        return chipText;
    }

    // MARK: - 流水线行

    void BuildPipeline()
    {
        PipelineBox.Children.Clear();
        // The row map is rebuilt on each run; SetRowBusy and SetRowDone quietly do nothing for a
        // key that is not among the catalog agents.
        _rows.Clear();
        PipelineBox.IsVisible = true;
        foreach (var agent in StoryLoomCatalog.Agents)
            PipelineBox.Children.Add(BuildRow(agent));
    }

    View BuildRow(LoomAgent agent)
    {
        var icon = new Label { Text = agent.Emoji, FontSize = 18, WidthRequest = 34, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
        var name = new Label { Text = agent.Name, FontSize = 12.5, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb(agent.Accent) };
        var desc = new Label { Text = "", FontSize = 11, TextColor = Color.FromArgb("#8C95C4"), LineBreakMode = LineBreakMode.WordWrap };
        var text = new VerticalStackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center };
        text.Children.Add(name);
        text.Children.Add(desc);

        var grid = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) }, ColumnSpacing = 8, Padding = new Thickness(12, 9) };
        grid.Add(icon, 0, 0);
        grid.Add(text, 1, 0);

        var frame = new Frame
        {
            Padding = new Thickness(0),
            CornerRadius = 14,
            HasShadow = false,
            BackgroundColor = Color.FromArgb("#161D44"),
            BorderColor = Color.FromArgb("#232C58"),
            Content = grid,
        };
        _rows[agent.Key] = (name, desc, frame);
        return frame;
    }

    void SetRowBusy(string key, string label)
    {
        if (!_rows.TryGetValue(key, out var row)) return;
        row.Label.Text = label;
        row.Verdict.Text = "正在…";
        row.Verdict.TextColor = Color.FromArgb("#8C95C4");
        row.Frame.BorderColor = Color.FromArgb("#3A4680");
    }

    void SetRowDone(string key, string text)
    {
        if (!_rows.TryGetValue(key, out var row)) return;
        var agent = StoryLoomCatalog.Agent(key);
        row.Label.Text = agent.Emoji + " " + agent.Name + " ✓";
        row.Verdict.Text = text;
        row.Verdict.TextColor = Color.FromArgb("#AAB2D8");
        row.Frame.BorderColor = Color.FromArgb("#2A3568");
    }

    async Task StepAsync(string key, int delayMs, Func<string> work)
    {
        var agent = StoryLoomCatalog.Agent(key);
        SetRowBusy(key, agent.Emoji + " " + agent.Name + " 正在…");
        // The step waits first and runs its work afterwards, so each row shows "正在…" for the full
        // delay before its record is pushed.
        await Task.Delay(delayMs);
        SetRowDone(key, work());
    }

    // MARK: - 故事卡（逐段呈现，再显示全文）

    void RenderStory(LoomStory story, bool isAi)
    {
        StoryTitle.Text = "🌛 " + story.Title;
        StoryBadge.Text = isAi ? "AI 编写" : "内置模板";
        StoryBadge.TextColor = isAi ? Color.FromArgb("#B9AEFF") : Color.FromArgb("#C9D2F5");
        StoryMood.Text = story.Mood;

        ParaBox.Children.Clear();
        _paraLabels.Clear();
        foreach (var para in story.Paragraphs)
        {
            var label = new Label { Text = para, FontSize = 14.5, LineHeight = 1.55, TextColor = Color.FromArgb("#DCE3FF"), Opacity = 0 };
            _paraLabels.Add(label);
            ParaBox.Children.Add(label);
        }

        StoryCard.IsVisible = true;
        ReadBtn.IsEnabled = true;
        SaveBtn.IsEnabled = true;
        ReadBtn.Text = "🔊 读一读";
        // Not awaited, so the stars are awarded and growth is redrawn while paragraphs are still
        // fading in.
        RevealAsync();
    }

    async Task RevealAsync()
    {
        _revealing = true;
        foreach (var label in _paraLabels.ToList())
        {
            // Clearing the flag stops the loop before the next paragraph; OnShowFull clears it and
            // cancels any running fade.
            if (!_revealing) break;
            await label.FadeTo(1, 420, Easing.CubicOut);
            await Task.Delay(180);
        }
        _revealing = false;
    }

    void OnShowFull(object? sender, EventArgs e)
    {
        _revealing = false;
        foreach (var label in _paraLabels)
        {
            label.Opacity = 1;
            label.CancelAnimations();
        }
    }

    // MARK: - 朗读

    async void OnReadStory(object? sender, EventArgs e)
    {
        // A second tap while speaking acts as stop.
        if (_speaking) { StopTts(); return; }
        if (_story is not { } story) return;
        _speaking = true;
        ReadBtn.Text = "⏹ 停下";
        // Each read gets a fresh token source; StopTts cancels and disposes it, which ends the
        // paragraph loop and skips the closing goodnight line.
        _ttsCts = new CancellationTokenSource();
        var ct = _ttsCts.Token;
        try
        {
            float pitch = KidsSafeDesktop.Models.VoiceStyles.Current.Pitch;
            for (int i = 0; i < story.Paragraphs.Count; i++)
            {
                if (ct.IsCancellationRequested) break;
                Highlight(i);
                await Tts.SpeakAsync(story.Paragraphs[i], "zh", ct, pitch);
            }
            if (!ct.IsCancellationRequested)
                await Tts.SpeakAsync("晚安，明天见。", "zh", ct, pitch);
        }
        catch (Exception) { }
        finally { Highlight(-1); StopTts(); }
    }

    void Highlight(int index)
    {
        for (int i = 0; i < _paraLabels.Count; i++)
        {
            bool on = i == index;
            _paraLabels[i].TextColor = on ? Color.FromArgb("#FFE9A8") : Color.FromArgb("#DCE3FF");
            _paraLabels[i].FontAttributes = on ? FontAttributes.Bold : FontAttributes.None;
        }
    }

    void StopTts()
    {
        // Cancel may throw if the source is already disposed; the error is ignored so the
        // remaining reset always runs.
        try { _ttsCts?.Cancel(); } catch { }
        _ttsCts?.Dispose();
        _ttsCts = null;
        _speaking = false;
        // ReadBtn is checked for null because StopTts can run from lifecycle events as well as
        // button taps.
        if (ReadBtn != null) ReadBtn.Text = "🔊 读一读";
        Highlight(-1);
    }

    // MARK: - 收藏

    void OnSaveStory(object? sender, EventArgs e)
    {
        if (_story == null) return;
        // AddStory returns false for a story already in the library, so saving twice gives a
        // notice and adds nothing.
        if (StoryLoomStore.AddStory(_story))
        {
            Buzz("已收藏到故事库 ⭐");
            RenderLibrary();
            RenderGrowth();
        }
        else Buzz("这个故事已经收藏过了 ⭐");
    }

    /// <summary>按天计的共创奖励桶，达到上限后不再发星。</summary>
    void AwardStars(LoomStory story)
    {
        // The bucket key changes at local midnight, so the cap of three counts per calendar day;
        // after the third award in a day, further stories earn nothing until the date rolls over.
        string bucket = "loom_" + DateTime.Today.ToString("yyyyMMdd");
        // The check happens before awarding, so the cap compares award count, not star total: each
        // award gives StarsPerStory stars.
        if (StarCenter.CountOf(bucket) >= DailyStarCap) return;
        try
        {
            // A failure to award is swallowed so the story card, growth charts and star label
            // still refresh after a finished story.
            StarCenter.Award("story", bucket, story.Title, "🌙", StarsPerStory, "共创故事", false);
        }
        catch (Exception) { }
    }

    // MARK: - 故事库 tab

    void RenderLibrary()
    {
        LibraryBox.Children.Clear();
        var all = StoryLoomStore.Library;
        LibraryHint.IsVisible = true;
        LibraryHint.Text = all.Count == 0 ? "生成一个故事，点「⭐ 收藏」就会飞到这里" : $"共 {all.Count} 个故事 · 点开可以再听一遍，也能删除";
        foreach (var s in all)
        {
            var icon = new Label { Text = s.Emoji, FontSize = 22, WidthRequest = 34, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
            var title = new Label { Text = s.Title, FontSize = 15, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#FFE9A8"), LineBreakMode = LineBreakMode.TailTruncation };
            var preview = new Label { Text = s.Preview, FontSize = 11.5, TextColor = Color.FromArgb("#8C95C4"), MaxLines = 1, LineBreakMode = LineBreakMode.TailTruncation };
            var meta = new Label { Text = s.TimeText + " · " + s.Mood, FontSize = 10.5, TextColor = Color.FromArgb("#6E79A8") };
            var text = new VerticalStackLayout { Spacing = 3, VerticalOptions = LayoutOptions.Center };
            text.Children.Add(title);
            text.Children.Add(preview);
            text.Children.Add(meta);

            var grid = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) }, ColumnSpacing = 10, Padding = new Thickness(12, 10) };
            grid.Add(icon, 0, 0);
            grid.Add(text, 1, 0);

            var frame = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 16,
                HasShadow = false,
                BackgroundColor = Color.FromArgb("#1C244E"),
                BorderColor = Color.FromArgb("#2A3568"),
                Content = grid,
            };
            var tap = new TapGestureRecognizer();
            tap.Tapped += async (_, _) => await OpenStoryAsync(s);
            frame.GestureRecognizers.Add(tap);
            LibraryBox.Children.Add(frame);
        }
    }

    async Task OpenStoryAsync(LoomSavedStory saved)
    {
        StopTts();
        // PushAsync returns once the view page is shown; the library is re-rendered in OnAppearing
        // on return, since the view page can delete the story.
        await Navigation.PushAsync(new StoryLoomViewPage(saved));
    }

    // MARK: - 成长 tab

    void RenderGrowth()
    {
        StatStory.Text = StoryLoomStore.StoryCount.ToString();
        StatSession.Text = StoryLoomStore.Sessions.ToString();
        StatRecord.Text = StoryLoomStore.RecordCount.ToString();
        StatKeyword.Text = StoryLoomStore.KeywordCount.ToString();

        _radar.Values = StoryLoomCatalog.Dimensions.ToDictionary(d => d.Key, d => StoryLoomStore.ValueOf(d.Key));
        RadarView.Invalidate();

        RenderDims();
        RenderTalents();
        RenderRecords();
    }

    void RenderDims()
    {
        DimsBox.Children.Clear();
        foreach (var dim in StoryLoomCatalog.Dimensions)
        {
            int value = StoryLoomStore.ValueOf(dim.Key);
            int delta = StoryLoomStore.DeltaOf(dim.Key);

            var name = new Label { Text = delta > 0 ? $"{dim.Emoji} {dim.Name}  ▲+{delta}" : dim.Emoji + " " + dim.Name, FontSize = 12.5, TextColor = Color.FromArgb("#C9D2F5") };
            var score = new Label { Text = $"{value}/10", FontSize = 11.5, TextColor = Color.FromArgb("#8C95C4"), HorizontalOptions = LayoutOptions.End };

            var head = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
            head.Add(name, 0, 0);
            head.Add(score, 1, 0);

            // 进度条用列比例做满值条
            var track = new Grid { HeightRequest = 7, BackgroundColor = Color.FromArgb("#232C58") };
            // Each column gets at least 0.6 star so neither side collapses to zero width: a value
            // of 0 gives 0.6 : 10, and a value of 10 gives 10 : 0.6.
            track.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(Math.Max(value, 0.6), GridUnitType.Star)));
            track.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(Math.Max(10 - value, 0.6), GridUnitType.Star)));
            track.Add(new BoxView { Color = Color.FromArgb(dim.Accent), CornerRadius = 4 }, 0, 0);
            track.Add(new BoxView { Color = Colors.Transparent }, 1, 0);

            var row = new VerticalStackLayout { Spacing = 4 };
            row.Children.Add(head);
            row.Children.Add(track);
            DimsBox.Children.Add(row);
        }
    }

    void RenderTalents()
    {
        TalentsBox.Children.Clear();
        var strongest = StoryLoomStore.StrongestDimension();
        var header = new Label
        {
            Text = strongest == null ? "💫 天赋卡 · 随着共创慢慢显现" : "💫 天赋卡 · 最近「" + strongest.Name + "」长得最快",
            FontSize = 12.5,
            TextColor = Color.FromArgb("#8C95C4"),
        };
        TalentsBox.Children.Add(header);

        foreach (var card in StoryLoomCatalog.Talents)
        {
            var icon = new Label { Text = card.Icon, FontSize = 20, VerticalOptions = LayoutOptions.Center };
            var name = new Label { Text = card.Name, FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb(card.Accent) };
            var desc = new Label { Text = card.Desc, FontSize = 11.5, TextColor = Color.FromArgb("#AAB2D8"), LineBreakMode = LineBreakMode.WordWrap };
            var badges = new HorizontalStackLayout { Spacing = 6 };
            foreach (var b in card.Badges)
            {
                badges.Children.Add(new Border
                {
                    BackgroundColor = Color.FromArgb("#232C58"),
                    Stroke = Color.FromArgb("#2A3568"),
                    StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 9 },
                    Padding = new Thickness(8, 3),
                    Content = new Label { Text = b, FontSize = 10, TextColor = Color.FromArgb("#C9D2F5") },
                });
            }
            var col = new VerticalStackLayout { Spacing = 4 };
            col.Children.Add(name);
            col.Children.Add(desc);
            col.Children.Add(badges);

            var grid = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) }, ColumnSpacing = 10, Padding = new Thickness(12, 10) };
            grid.Add(icon, 0, 0);
            grid.Add(col, 1, 0);

            TalentsBox.Children.Add(new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 16,
                HasShadow = false,
                BackgroundColor = Color.FromArgb("#1C244E"),
                BorderColor = Color.FromArgb("#2A3568"),
                Content = grid,
            });
        }
    }

    void RenderRecords()
    {
        RecordBox.Children.Clear();
        var records = StoryLoomStore.RecentRecords();
        if (records.Count == 0)
        {
            RecordBox.Children.Add(new Label { Text = "还没有记录。讲一个故事，这里就会热闹起来。", FontSize = 11.5, TextColor = Color.FromArgb("#6E79A8") });
            return;
        }
        foreach (var r in records)
        {
            var time = new Label { Text = r.TimeText, FontSize = 10, TextColor = Color.FromArgb("#6E79A8"), WidthRequest = 36, VerticalOptions = LayoutOptions.Start };
            var text = new Label { Text = r.Who + "：" + r.Text, FontSize = 11.5, TextColor = Color.FromArgb("#AAB2D8"), LineBreakMode = LineBreakMode.WordWrap };
            var grid = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) }, ColumnSpacing = 8 };
            grid.Add(time, 0, 0);
            grid.Add(text, 1, 0);
            RecordBox.Children.Add(grid);
        }
    }

    // MARK: - AI 设置与重置

    async void OnAiSettings(object? sender, EventArgs e)
    {
        var settings = ServiceProvider.Get<ISettingsService>();
        if (settings.HasPin)
        {
            // A cancelled prompt returns null and leaves the settings closed; a wrong PIN also
            // stops before the settings page opens.
            var pin = await DisplayPromptAsync("家长验证", "请输入家长密码", "确定", "取消", "4 位密码", maxLength: 8, keyboard: Keyboard.Numeric);
            if (pin == null) return;
            if (!settings.VerifyPin(pin)) { await DisplayAlert("密码不对", "再试一次吧。", "好"); return; }
        }
        await Navigation.PushModalAsync(new StoryLoomAiPage());
    }

    async void OnClearGrowth(object? sender, EventArgs e)
    {
        if (!await DisplayAlert("清空成长数据", "六个维度的数值与世界记录会回到初始状态，故事库里的收藏不受影响。", "清空", "再想想")) return;
        StoryLoomStore.ClearGrowth();
        RenderGrowth();
        Buzz("成长数据已清空");
    }

    // MARK: - 提示

    void Buzz(string text)
    {
        try { ServiceProvider.Get<ISoundService>().PlayClick(); } catch { }
        _ = ShowToastAsync(text);
    }

    async Task ShowToastAsync(string text)
    {
        try
        {
            var toast = new Border
            {
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 18 },
                Stroke = Colors.Transparent,
                BackgroundColor = Color.FromArgb("#EE1C244E"),
                Padding = new Thickness(16, 10),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(20, 0, 20, 90),
                Opacity = 0,
                Content = new Label { Text = text, FontSize = 13, TextColor = Colors.White },
            };
            // Without a Grid as the page content there is nowhere to overlay the toast, so it is
            // skipped.
            if (Content is not Grid root) return;
            root.Add(toast);
            Grid.SetRow(toast, 0);
            // The toast spans every root row so that its bottom alignment and 90 margin are
            // measured from the bottom of the page; Math.Max keeps the span at least 1 when the
            // grid has no rows.
            Grid.SetRowSpan(toast, Math.Max(1, root.RowDefinitions.Count));
            await toast.FadeTo(1, 160);
            await Task.Delay(1700);
            await toast.FadeTo(0, 220);
            root.Remove(toast);
        }
        catch (Exception) { }
    }
}
