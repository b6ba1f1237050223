using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Layouts;
using ChoreRecord = KidsSafeDesktop.Models.ChoreRecord;
using ChoreTask = KidsSafeDesktop.Models.ChoreTask;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 「小小家务英雄」页：
///   自定义导航栏 · 积分卡（累计 / 已兑）· 「今日任务 / 奖励商店 / 周报统计」三段 Tab。
///
/// 身份切换有家长密码验证：孩子看到的是「完成 / 待确认 / 已完成」按钮，
/// 家长能看到「确认 / 驳回 / 编辑 / 删除」，同时管理任务和奖励这两件单靠孩子看不到的事。
/// </summary>
public partial class ChoreHeroPage : ContentPage
{
    // 任务筛选 / 页签 / 周偏移 / 奖励范围：只活在页面里，切身份不丢
    private int _tab;  // 0 任务 1 奖励 2 报告
    /// <summary>
    /// The offset counts whole weeks: 0 is this week and negative values go back. It is passed to
    /// WeekStats, WeekDates and TopTasks.
    /// </summary>
    private int _weekOffset;
    private ChoreDifficulty? _taskFilter;
    private bool _rewardAffordableOnly;
    /// <summary>
    /// This field is cleared only when the page instance is created, not when the role switches
    /// back to child.
    /// </summary>
    private bool _parentVerifiedThisSession; // 本次打开「小小家务英雄」只验证一次密码

    private bool ParentMode => ChoreService.Store.ParentMode;

    public ChoreHeroPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        // Each new page starts in child mode, so a parent session never carries over into the next
        // time the page is opened. The flag lives on the shared store and is saved when the role
        // changes.
        ChoreService.Store.ParentMode = false;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Settings are read before the role button can be used, because the PIN check needs them.
        // A load failure is swallowed so the page still opens, and HasPin then reflects whatever
        // the settings service already holds.
        try { await ServiceProvider.Get<ISettingsService>().LoadAsync(); } catch { }  // 家长密码校验要的设置，需从本地读盘
        BuildChips();
        RenderAll();
    }

    // ─────────────────────────── 整页刷新 ───────────────────────────

    private void RenderAll()
    {
        RenderRole();
        RenderPoints();
        RenderTasks();
        RenderRewards();
        RenderReport();
        ApplyTab();
    }

    private void RenderRole()
    {
        // In parent mode the header shows the family total, and the add buttons appear only for
        // parents.
        RoleLabel.Text = ParentMode ? "家庭积分（家长模式）" : "我的积分";
        RoleBtn.Text = ParentMode ? "🧒 我是孩子" : "👨‍👩‍👧 家长";
        RoleBtn.BackgroundColor = ParentMode ? Color.FromArgb("#8AB4FF") : Color.FromArgb("#FFFFFF99");
        AddTaskBtn.IsVisible = ParentMode;
        AddRewardBtn.IsVisible = ParentMode;
    }

    private void RenderPoints()
    {
        var p = ChoreService.Store.Points;
        PointsLabel.Text = p.Current.ToString();
        TotalLabel.Text = $"🏆 累计 {p.Total}";
        ExchangedLabel.Text = $"🎁 已兑 {p.Exchanged}";
    }

    // ─────────────────────────── 今日任务 ───────────────────────────

    private void RenderTasks()
    {
        var store = ChoreService.Store;
        var todays = ChoreService.TodayMap();

        // 统计行 3 个数字卡
        var done = todays.Values.Count(r => r.Status == ChoreStatus.Confirmed);
        var pending = todays.Values.Count(r => r.Status == ChoreStatus.Pending);
        StatDone.Text = done.ToString();
        StatPending.Text = pending.ToString();
        // Today's confirmed and pending records are subtracted from the current task count. The
        // result is clamped so the to-do figure never goes negative when today's records outnumber
        // the tasks.
        StatTodo.Text = Math.Max(0, store.Tasks.Count - done - pending).ToString();

        // 难度筛选胶囊（激活态）
        foreach (var chip in TaskChips.Children.OfType<Button>())
        {
            // RenderTasks reads the tag stored in CommandParameter by Chip to decide which chip is
            // highlighted. A chip with no tag counts as "all", and any tag it does not recognise
            // falls through to Hard.
            var tag = chip.CommandParameter as string ?? "all";
            var on = tag switch
            {
                "all" => _taskFilter == null,
                "easy" => _taskFilter == ChoreDifficulty.Easy,
                "medium" => _taskFilter == ChoreDifficulty.Medium,
                _ => _taskFilter == ChoreDifficulty.Hard,
            };
            chip.BackgroundColor = on ? Yellow : White;
            chip.TextColor = on ? Ink : Color.FromArgb("#7A6A3A");
        }

        // 任务卡
        TaskHost.Children.Clear();
        var source = store.Tasks
            .Where(t => _taskFilter == null || t.Difficulty == _taskFilter)
            .ToList();
        if (source.Count == 0)
        {
            TaskHost.Children.Add(EmptyHint("📭", "还没有任务，让家长添加一个吧"));
            return;
        }
        foreach (var task in source)
        {
            // A null record means the task has no check-in today, and BuildTaskCard then shows the
            // "完成" button.
            todays.TryGetValue(task.Id, out var record);
            TaskHost.Children.Add(BuildTaskCard(task, record));
        }
    }

    private Microsoft.Maui.Controls.View BuildTaskCard(ChoreTask task, ChoreRecord? rec)
    {
        var card = new Frame
        {
            Padding = new Thickness(14, 12),
            CornerRadius = 18,
            HasShadow = false,
            BackgroundColor = rec?.Status switch
            {
                ChoreStatus.Pending => Color.FromArgb("#FFF8E8"),
                ChoreStatus.Confirmed => Color.FromArgb("#F0FBF0"),
                ChoreStatus.Rejected => Color.FromArgb("#FFF0F0"),
                _ => White,
            },
            BorderColor = Colors.Transparent,
        };

        var grid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            ColumnSpacing = 12,
        };

        // emoji 小圆
        var emojiBox = new Frame
        {
            WidthRequest = 46,
            HeightRequest = 46,
            CornerRadius = 23,
            Padding = 0,
            HasShadow = false,
            BackgroundColor = Color.FromArgb("#FFF3D6"),
            VerticalOptions = LayoutOptions.Center,
            Content = new Label
            {
                Text = task.Emoji,
                FontSize = 24,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            },
        };
        grid.Add(emojiBox, 0, 0);

        // 名称 + 难度 + 积分
        var meta = new VerticalStackLayout { Spacing = 3, VerticalOptions = LayoutOptions.Center };
        meta.Add(new Label { Text = task.Name, FontSize = 16, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#4E3B12") });

        var chips = new HorizontalStackLayout { Spacing = 6 };
        chips.Add(new Label
        {
            Text = $"{task.DifficultyEmoji} {task.DifficultyLabel}",
            FontSize = 11,
            BackgroundColor = task.DifficultyBg,
            TextColor = task.DifficultyColor,
            Padding = new Thickness(6, 2),
        });
        chips.Add(new Label
        {
            Text = $"⭐ {task.Points} 分",
            FontSize = 11.5,
            FontAttributes = FontAttributes.Bold,
            TextColor = Ink,
            BackgroundColor = Yellow,
            Padding = new Thickness(7, 2),
        });
        meta.Add(chips);
        // The reason line appears only on rejected cards, and only when the reason is not blank. A
        // parent who submits an empty prompt still rejects the task, but the card then shows no
        // reason.
        if (rec?.Status == ChoreStatus.Rejected && !string.IsNullOrWhiteSpace(rec.RejectReason))
            meta.Add(new Label { Text = "原因：" + rec.RejectReason, FontSize = 11, TextColor = Color.FromArgb("#C04848") });
        grid.Add(meta, 1, 0);

        // 右侧状态按钮
        var actions = new VerticalStackLayout { Spacing = 4, VerticalOptions = LayoutOptions.Center };
        // Any status other than null, Pending or Confirmed reaches the default branch, which is
        // the rejected case. "重做" on a rejected task calls the same Complete path as a first
        // check-in.
        switch (rec?.Status)
        {
            case null:
                actions.Add(SmallButton("✅ 完成", Color.FromArgb("#7BCB7B"), White, () => OnComplete(task)));
                break;
            case ChoreStatus.Pending:
                // Only parents get confirm and reject. A child sees a disabled placeholder button,
                // because SmallButton disables any button whose tap is null.
                if (ParentMode)
                {
                    actions.Add(SmallButton("👍 确认", Color.FromArgb("#7BCB7B"), White, () => OnConfirm(task)));
                    actions.Add(SmallButton("👎 驳回", Color.FromArgb("#FF7676"), White, () => OnReject(task)));
                }
                else
                {
                    actions.Add(SmallButton("⏳ 待确认", Color.FromArgb("#E0E4E8"), Color.FromArgb("#8A8F98"), null));
                }
                break;
            case ChoreStatus.Confirmed:
                actions.Add(SmallButton("✅ 已完成", Color.FromArgb("#DCEFDC"), Color.FromArgb("#4A8A4A"), null));
                break;
            default:
                actions.Add(SmallButton("🔄 重做", Color.FromArgb("#FFB74D"), Ink, () => OnComplete(task)));
                break;
        }
        grid.Add(actions, 2, 0);

        // 「编辑 / 删除」是家长管任务的入口，做在卡里、而不是长按 / 边缘滑动（那些孩子根本猜不到）。
        var body = new VerticalStackLayout { Spacing = 6 };
        body.Add(grid);
        if (ParentMode)
        {
            var links = new HorizontalStackLayout { Spacing = 12, HorizontalOptions = LayoutOptions.End };
            links.Add(LinkButton("✏️ 编辑", () => OnEditTask(task)));
            // 只有「家长自己加的」任务能删；内置的留着，想换就改。
            if (task.Custom)
                links.Add(LinkButton("🗑️ 删除", () => OnDeleteTask(task)));
            body.Add(links);
        }

        card.Content = body;
        return card;
    }

    // ─────────────────────────── 打卡 · 确认 · 驳回 · 删除 ───────────────────────────

    private async void OnComplete(ChoreTask task)
    {
        // Points and task cards are refreshed before the dialog, so the new status shows behind
        // it.
        ChoreService.Complete(task.Id);
        RenderPoints();
        RenderTasks();
        // Sound errors are ignored so a missing audio service cannot block a check-in.
        try { ServiceProvider.Get<ISoundService>().PlayCorrect(); } catch { }
        await DisplayAlert(
            "打卡成功",
            ParentMode
                ? "已记录，点「确认」就会加到积分里。"
                : "已交给爸爸妈妈确认，等他们说「做得好」就有积分啦！",
            "好");
    }

    private async void OnConfirm(ChoreTask task)
    {
        // Confirm returns extra points beyond the task's own value. The dialog mentions them only
        // when they are above zero.
        var bonus = ChoreService.Confirm(task.Id);
        RenderPoints();
        RenderTasks();
        RenderReport();
        try { ServiceProvider.Get<ISoundService>().PlayCorrect(); } catch { }
        var msg = $"「{task.Name}」+{task.Points} 分，已加到孩子的积分里。";
        if (bonus > 0) msg += $"\n\n🎉 还有额外奖励 +{bonus} 分（全部完成或连续打卡）。";
        await DisplayAlert("确认完成", msg, "好");
    }

    private async void OnReject(ChoreTask task)
    {
        var reason = await DisplayPromptAsync("驳回打卡", "写一句具体的原因，孩子才知道怎么改：", "提交", "取消", "例如：桌面还有水渍", maxLength: 30);
        // Null means Cancel. An empty string is a real submit and still rejects the task.
        if (reason == null) return;   // 家长点了「取消」
        ChoreService.Reject(task.Id, reason);
        RenderTasks();
    }

    private async void OnDeleteTask(ChoreTask task)
    {
        if (!await DisplayAlert("删除任务", $"确定删除「{task.Name}」吗？", "删除", "取消")) return;
        // The report is redrawn as well as the tasks, since its rankings and history come from the
        // store.
        ChoreService.DeleteTask(task.Id);
        RenderTasks();
        RenderReport();
    }

    private async void OnEditTask(ChoreTask task)
    {
        var edited = await EditTaskAsync(task);
        if (edited == null) return;
        ChoreService.SaveTask(edited);
        RenderTasks();
    }

    private async void OnAddTask(object? sender, EventArgs e)
    {
        var created = await EditTaskAsync(null);
        if (created == null) return;
        ChoreService.SaveTask(created);
        RenderTasks();
    }

    // 任务编辑页是模态全屏：它要「保存 / 放弃」，是一个「请你决定一下」的动作，
    // 该有自己的界面和返回路径（放弃就得结束任务），不是几行标签+输入框的卡片。
    private Task<ChoreTask?> EditTaskAsync(ChoreTask? existing)
    {
        var tcs = new TaskCompletionSource<ChoreTask?>();
        // The push is not awaited. The returned task completes only when ChoreEditPage sets the
        // completion source, and a null result means the edit was abandoned, so callers save
        // nothing.
        _ = Navigation.PushModalAsync(new ChoreEditPage(existing, tcs));
        return tcs.Task;
    }

    // ─────────────────────────── 奖励商店 ───────────────────────────

    private void RenderRewards()
    {
        RenderRewardChips();
        var store = ChoreService.Store;
        var points = store.Points.Current;

        RewardHost.Children.Clear();
        var source = store.Rewards
            .Where(r => !_rewardAffordableOnly || r.Points <= points)
            .ToList();
        if (source.Count == 0)
        {
            RewardHost.Children.Add(EmptyHint("🎁", _rewardAffordableOnly ? "积分还不够兑换，继续做家务吧" : "还没有奖励"));
        }
        else
        {
            // Each card is given the current points, so the redeem button is enabled only when the
            // child can afford the reward.
            foreach (var reward in source) RewardHost.Children.Add(BuildRewardCard(reward, points));
        }

        RedemptionHost.Children.Clear();
        if (store.Redemptions.Count == 0)
        {
            RedemptionHost.Children.Add(EmptyHint("📭", "还没有兑换记录"));
            return;
        }
        // Redemptions are shown in reverse list order, limited to the last 20 entries in the list.
        foreach (var r in store.Redemptions.AsEnumerable().Reverse().Take(20))
        {
            RedemptionHost.Children.Add(RowCard(r.RewardEmoji, r.RewardName, r.Date + " " + r.Time, $"-{r.Points} 分", Color.FromArgb("#C04848")));
        }
    }

    private void RenderRewardChips()
    {
        // The two filter chips are built once. On later renders they are only restyled by
        // position, so index 0 must stay "全部奖励" and index 1 must stay "✨ 我能兑换".
        if (RewardChips.Children.Count == 0)
        {
            RewardChips.Children.Add(Chip("全部奖励", !_rewardAffordableOnly, () => { _rewardAffordableOnly = false; RenderRewards(); }));
            RewardChips.Children.Add(Chip("✨ 我能兑换", _rewardAffordableOnly, () => { _rewardAffordableOnly = true; RenderRewards(); }));
            return;
        }
        if (RewardChips.Children[0] is Button b0)
        {
            b0.BackgroundColor = _rewardAffordableOnly ? White : Yellow;
            b0.TextColor = _rewardAffordableOnly ? Color.FromArgb("#7A6A3A") : Ink;
        }
        if (RewardChips.Children[1] is Button b1)
        {
            b1.BackgroundColor = _rewardAffordableOnly ? Yellow : White;
            b1.TextColor = _rewardAffordableOnly ? Ink : Color.FromArgb("#7A6A3A");
        }
    }

    private Microsoft.Maui.Controls.View BuildRewardCard(ChoreReward reward, int points)
    {
        var enough = points >= reward.Points;
        var col = new VerticalStackLayout { Spacing = 4 };
        col.Add(new Label { Text = reward.Emoji, FontSize = 34, HorizontalOptions = LayoutOptions.Center });
        col.Add(new Label { Text = reward.Name, FontSize = 15, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#4E3B12"), HorizontalTextAlignment = TextAlignment.Center });
        col.Add(new Label
        {
            Text = $"⭐ {reward.Points} 分",
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            TextColor = White,
            BackgroundColor = Blue,
            Padding = new Thickness(8, 2),
            HorizontalOptions = LayoutOptions.Center,
        });
        if (!string.IsNullOrWhiteSpace(reward.Description))
            col.Add(new Label { Text = reward.Description, FontSize = 11, TextColor = Color.FromArgb("#9C8A5A"), HorizontalTextAlignment = TextAlignment.Center });
        // The button is disabled when points are short. OnRedeem still reports Redeem's own
        // message when it fails.
        col.Add(SmallButton(enough ? "🎁 兑换" : "积分不足", enough ? Color.FromArgb("#FFA94D") : Color.FromArgb("#E0E4E8"), enough ? White : Color.FromArgb("#8A8F98"), enough ? () => OnRedeem(reward) : null));
        if (ParentMode)
        {
            var links = new HorizontalStackLayout { Spacing = 12, HorizontalOptions = LayoutOptions.Center };
            links.Add(LinkButton("✏️", () => OnEditReward(reward)));
            if (reward.Custom) links.Add(LinkButton("🗑️", () => OnDeleteReward(reward)));
            col.Add(links);
        }

        var card = new Frame
        {
            Padding = new Thickness(12, 14),
            CornerRadius = 18,
            HasShadow = false,
            BackgroundColor = White,
            BorderColor = Colors.Transparent,
            Content = col,
        };
        return card;
    }

    private async void OnRedeem(ChoreReward reward)
    {
        var (success, message) = ChoreService.Redeem(reward.Id);
        RenderPoints();
        RenderRewards();
        if (success)
        {
            try { ServiceProvider.Get<ISoundService>().PlayCorrect(); } catch { }
            await DisplayAlert("🎁 兑换成功", message + "\n\n拿给爸爸妈妈看，让他们帮你实现吧！", "好");
        }
        else
        {
            await DisplayAlert("还不能兑换", message, "好");
        }
    }

    private async void OnDeleteReward(ChoreReward reward)
    {
        if (!await DisplayAlert("删除奖励", $"确定删除「{reward.Name}」吗？", "删除", "取消")) return;
        ChoreService.DeleteReward(reward.Id);
        RenderRewards();
    }

    private async void OnEditReward(ChoreReward reward)
    {
        var edited = await EditRewardAsync(reward);
        if (edited == null) return;
        ChoreService.SaveReward(edited);
        RenderRewards();
    }

    private async void OnAddReward(object? sender, EventArgs e)
    {
        var created = await EditRewardAsync(null);
        if (created == null) return;
        ChoreService.SaveReward(created);
        RenderRewards();
    }

    private Task<ChoreReward?> EditRewardAsync(ChoreReward? existing)
    {
        var tcs = new TaskCompletionSource<ChoreReward?>();
        // This works the same way as EditTaskAsync: ChoreRewardEditPage completes the source, and
        // null means nothing is saved.
        _ = Navigation.PushModalAsync(new ChoreRewardEditPage(existing, tcs));
        return tcs.Task;
    }

    // ─────────────────────────── 周报统计 ───────────────────────────

    private void RenderReport()
    {
        var stats = ChoreService.WeekStats(_weekOffset);
        // The label names the offset relative to the current week. For example, -3 shows "前 3 周"
        // and 2 shows "后 2 周".
        WeekLabel.Text = _weekOffset switch { 0 => "本周", -1 => "上周", 1 => "下周", _ when _weekOffset < 0 => $"前 {-_weekOffset} 周", _ => $"后 {_weekOffset} 周" };

        // The week totals are summed from the per-day stats. The streak is not tied to the
        // selected week, because StreakDays takes no offset.
        WeekPoints.Text = stats.Sum(s => s.Points).ToString();
        WeekTasks.Text = stats.Sum(s => s.Count).ToString();
        WeekStreak.Text = ChoreService.StreakDays().ToString();

        RenderChart(stats);
        RenderTop3();

        CheckinHost.Children.Clear();
        // These keys must use the same "yyyy-MM-dd" text as the records' Date field, or no record
        // will match. The zero-padded format also makes the descending string sort on the next
        // line come out in date order.
        var keys = ChoreService.WeekDates(_weekOffset).Select(d => d.ToString("yyyy-MM-dd")).ToHashSet();
        // Only records whose date falls in the selected week are shown, newest first, and the list
        // stops at 20 entries.
        var records = ChoreService.Store.Records.Where(r => keys.Contains(r.Date)).OrderByDescending(r => r.Date).ThenByDescending(r => r.Time).Take(20).ToList();
        if (records.Count == 0)
        {
            CheckinHost.Children.Add(EmptyHint("📭", "这一周还没有打卡记录"));
            return;
        }
        foreach (var r in records)
        {
            var icon = r.Status == ChoreStatus.Confirmed ? "✅" : r.Status == ChoreStatus.Pending ? "⏳" : "❌";
            var points = r.Status == ChoreStatus.Confirmed ? $"+{r.Points} 分" : r.Status == ChoreStatus.Pending ? "待确认" : "已驳回";
            CheckinHost.Children.Add(RowCard(r.TaskEmoji, icon + " " + r.TaskName, r.Date + " " + r.Time, points,
                r.Status == ChoreStatus.Confirmed ? Color.FromArgb("#4A8A4A") : Color.FromArgb("#9C8A5A")));
        }
    }

    private void RenderChart(List<ChoreService.DayStat> stats)
    {
        ChartHost.Children.Clear();
        ChartHost.ColumnDefinitions.Clear();
        ChartHost.RowDefinitions.Clear();
        ChartHost.RowDefinitions.Add(new RowDefinition(GridLength.Star));

        // The scale has a floor of 10, so a week with small totals does not stretch a single point
        // into a full-height bar. For example, with a peak of 5 points the scale is 10, and a
        // 5-point day gets 118 × 5 / 10 = 59 units of height.
        var max = Math.Max(stats.Max(s => s.Points), 10);
        for (var i = 0; i < stats.Count; i++)
        {
            ChartHost.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            var s = stats[i];
            var bar = new VerticalStackLayout { Spacing = 4, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.Center };
            // A full RenderAll is needed after a role change, because the role decides which
            // buttons every card shows, not just the header.
            if (s.Points > 0)
                bar.Add(new Label { Text = s.Points.ToString(), FontSize = 10.5, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#7A6A3A"), HorizontalOptions = LayoutOptions.Center });
            // The tallest bar is 118 units, which leaves room in the 170-high chart for the value
            // label above it and the weekday label below it. Days with zero points still get a
            // 4-unit stub, so every column stays visible.
            var h = Math.Max(4, 118.0 * s.Points / max);
            bar.Add(new BoxView
            {
                HeightRequest = h,
                WidthRequest = 20,
                CornerRadius = new CornerRadius(8),
                Color = s.IsToday ? Blue : s.Points > 0 ? Yellow : Color.FromArgb("#E0E4E8"),
                VerticalOptions = LayoutOptions.End,
            });
            bar.Add(new Label { Text = "周" + s.WeekLabel, FontSize = 10.5, TextColor = s.IsToday ? Blue : Color.FromArgb("#9C8A5A"), HorizontalOptions = LayoutOptions.Center });
            Grid.SetColumn(bar, i);
            ChartHost.Children.Add(bar);
        }
    }

    private void RenderTop3()
    {
        Top3Host.Children.Clear();
        var list = ChoreService.TopTasks(_weekOffset);
        if (list.Count == 0)
        {
            Top3Host.Children.Add(EmptyHint("📊", "这一周还没有完成的记录"));
            return;
        }
        // There are three colours, indexed by rank, so gold, silver and bronze line up with places
        // 1 to 3 in TopTasks' order.
        var medals = new[] { Color.FromArgb("#FFD700"), Color.FromArgb("#C0C0C0"), Color.FromArgb("#CD7F32") };
        for (var i = 0; i < list.Count; i++)
        {
            var (name, emoji, count) = list[i];
            var grid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
                ColumnSpacing = 10,
            };
            grid.Add(new Frame
            {
                WidthRequest = 26,
                HeightRequest = 26,
                CornerRadius = 13,
                Padding = 0,
                HasShadow = false,
                BackgroundColor = medals[i],
                VerticalOptions = LayoutOptions.Center,
                Content = new Label { Text = (i + 1).ToString(), FontSize = 13, FontAttributes = FontAttributes.Bold, TextColor = White, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center },
            }, 0, 0);
            grid.Add(new Label { Text = emoji, FontSize = 20, VerticalOptions = LayoutOptions.Center }, 1, 0);
            grid.Add(new Label { Text = name, FontSize = 14.5, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#4E3B12"), VerticalOptions = LayoutOptions.Center }, 2, 0);
            grid.Add(new Label { Text = count + " 次", FontSize = 12.5, TextColor = Color.FromArgb("#9C8A5A"), VerticalOptions = LayoutOptions.Center }, 3, 0);
            Top3Host.Children.Add(new Frame { Padding = new Thickness(12, 9), CornerRadius = 14, HasShadow = false, BackgroundColor = White, Content = grid });
        }
    }

    /// <summary>
    /// Changing weeks redraws only the report. The tasks and rewards sections do not depend on the
    /// offset.
    /// </summary>
    private void OnPrevWeek(object? sender, EventArgs e) { _weekOffset--; RenderReport(); }
    private void OnNextWeek(object? sender, EventArgs e) { _weekOffset++; RenderReport(); }

    /// <summary>
    /// Switching tabs only changes visibility. Each section keeps whatever it last rendered.
    /// </summary>
    private void OnTabTasks(object? sender, EventArgs e) { _tab = 0; ApplyTab(); }
    private void OnTabRewards(object? sender, EventArgs e) { _tab = 1; ApplyTab(); }
    private void OnTabReport(object? sender, EventArgs e) { _tab = 2; ApplyTab(); }
    private void ApplyTab()
    {
        TasksSection.IsVisible = _tab == 0;
        RewardsSection.IsVisible = _tab == 1;
        ReportSection.IsVisible = _tab == 2;
        StyleTab(TabTasks, _tab == 0);
        StyleTab(TabRewards, _tab == 1);
        StyleTab(TabReport, _tab == 2);
    }
    private static void StyleTab(Button btn, bool on)
    {
        btn.BackgroundColor = on ? Blue : White;
        btn.TextColor = on ? White : Color.FromArgb("#5B4500");
    }

    // ─────────────────────────── 孩子 ⇄ 家长 身份切换 ───────────────────────────

    private async void OnRoleToggle(object? sender, EventArgs e)
    {
        var store = ChoreService.Store;
        // Leaving parent mode never asks for a PIN. Only the child-to-parent direction is guarded.
        if (ParentMode)
        {
            store.ParentMode = false;
            ChoreService.Save();
            RenderAll();
            return;
        }

        // The PIN is asked for only the first time in this page instance. After that, switching
        // back to parent skips the prompt until the page is created again, because the constructor
        // gives the field a fresh value.
        if (!_parentVerifiedThisSession)
        {
            var settings = ServiceProvider.Get<ISettingsService>();
            // With no PIN set, parent mode opens straight away and still counts as verified for
            // this page instance.
            if (settings.HasPin)
            {
                var pin = await DisplayPromptAsync("家长验证", "请输入家长密码", "确定", "取消", "4 位密码", maxLength: 8, keyboard: Keyboard.Numeric);
                // A null from the prompt means Cancel. An empty or wrong entry goes to VerifyPin,
                // and a failed check leaves the role unchanged.
                if (pin == null) return;   // 家长点了「取消」
                if (!settings.VerifyPin(pin)) { await DisplayAlert("密码不对", "再试一次吧。", "好"); return; }
            }
            _parentVerifiedThisSession = true;
        }

        store.ParentMode = true;
        ChoreService.Save();
        RenderAll();
    }

    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();

    // ─────────────────────────── 通用小组件 ───────────────────────────

    private void BuildChips()
    {
        // This guard stops OnAppearing from adding a second set of chips each time the page comes
        // back into view.
        if (TaskChips.Children.Count > 0) return;
        // The tags here must match the cases RenderTasks switches on.
        TaskChips.Children.Add(Chip("全部", true, () => { _taskFilter = null; RenderTasks(); }, "all"));
        TaskChips.Children.Add(Chip("🟢 简单", false, () => { _taskFilter = ChoreDifficulty.Easy; RenderTasks(); }, "easy"));
        TaskChips.Children.Add(Chip("🟡 中等", false, () => { _taskFilter = ChoreDifficulty.Medium; RenderTasks(); }, "medium"));
        TaskChips.Children.Add(Chip("🔴 困难", false, () => { _taskFilter = ChoreDifficulty.Hard; RenderTasks(); }, "hard"));
    }

    private Button Chip(string text, bool on, Action tap, string? tag = null)
    {
        var b = new Button
        {
            Text = text,
            FontSize = 13,
            HeightRequest = 36,
            Padding = new Thickness(14, 0),
            CornerRadius = 18,
            BackgroundColor = on ? Yellow : White,
            TextColor = on ? Ink : Color.FromArgb("#7A6A3A"),
            CommandParameter = tag,
        };
        b.Clicked += (_, _) => tap();
        return b;
    }

    /// <summary>
    /// A null tap gives a disabled button with no handler. This is how the status-only labels on
    /// cards are made.
    /// </summary>
    private Button SmallButton(string text, Color bg, Color fg, Action? tap)
    {
        var b = new Button
        {
            Text = text,
            FontSize = 12.5,
            FontAttributes = FontAttributes.Bold,
            HeightRequest = 34,
            Padding = new Thickness(10, 0),
            CornerRadius = 12,
            BackgroundColor = bg,
            TextColor = fg,
            IsEnabled = tap != null,
        };
        if (tap != null) b.Clicked += (_, _) => tap();
        return b;
    }

    private Button LinkButton(string text, Action tap)
    {
        var b = new Button
        {
            Text = text,
            FontSize = 12,
            HeightRequest = 26,
            Padding = new Thickness(4, 0),
            BackgroundColor = Colors.Transparent,
            TextColor = Color.FromArgb("#7A6A3A"),
        };
        b.Clicked += (_, _) => tap();
        return b;
    }

    private static Microsoft.Maui.Controls.View EmptyHint(string emoji, string text)
    {
        var col = new VerticalStackLayout { Spacing = 4, Padding = new Thickness(0, 18) };
        col.Add(new Label { Text = emoji, FontSize = 34, HorizontalOptions = LayoutOptions.Center });
        col.Add(new Label { Text = text, FontSize = 13, TextColor = Color.FromArgb("#9C8A5A"), HorizontalOptions = LayoutOptions.Center });
        return col;
    }

    private static Microsoft.Maui.Controls.View BuildStack(string title, string sub, double size)
    {
        var col = new VerticalStackLayout { Spacing = 1, VerticalOptions = LayoutOptions.Center };
        col.Children.Add(new Label { Text = title, FontSize = size, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#4E3B12") });
        col.Children.Add(new Label { Text = sub, FontSize = 11, TextColor = Color.FromArgb("#9C8A5A") });
        return col;
    }

    private static Microsoft.Maui.Controls.View RowCard(string emoji, string title, string sub, string right, Color rightColor)
    {
        var grid = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }, ColumnSpacing = 10 };
        grid.Children.Add(new Label { Text = emoji, FontSize = 22, VerticalOptions = LayoutOptions.Center });
        grid.Children.Add(BuildStack(title, sub, 14));
        grid.Children.Add(new Label { Text = right, FontSize = 13, FontAttributes = FontAttributes.Bold, TextColor = rightColor, VerticalOptions = LayoutOptions.Center });
        // Children.Add puts every child in column 0. The second and third children are moved into
        // columns 1 and 2 here, which depends on the order they were added.
        Grid.SetColumn((Microsoft.Maui.Controls.View)grid.Children[1], 1);
        Grid.SetColumn((Microsoft.Maui.Controls.View)grid.Children[2], 2);
        return new Frame { Padding = new Thickness(12, 10), CornerRadius = 14, HasShadow = false, BackgroundColor = White, Content = grid };
    }

    private static readonly Color Yellow = Color.FromArgb("#FFD54F");
    private static readonly Color YellowDeep = Color.FromArgb("#F5C518");
    private static readonly Color Ink = Color.FromArgb("#5B4500");
    private static readonly Color Blue = Color.FromArgb("#4A9FCB");
    private static readonly Color White = Colors.White;
}
