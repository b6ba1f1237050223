using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Pages;

public partial class EncouragePage : ContentPage
{
	private readonly RewardOutcome _outcome;
	private readonly AwardResult _award;
	// 学习类的「继续」回到原流程（如接着答题）；由调用方传入回调。
	private readonly Func<Task>? _onContinue;
	private bool _animated;
	private const int DailyGoal = 2;

	private static readonly (string Text, string From)[] Quotes =
	{
		("不积跬步，无以至千里。", "荀子"),
		("读书破万卷，下笔如有神。", "杜甫"),
		("温故而知新，可以为师矣。", "孔子"),
		("少壮不努力，老大徒伤悲。", "汉乐府"),
		("学而不思则罔，思而不学则殆。", "孔子"),
		("书山有路勤为径，学海无涯苦作舟。", "韩愈"),
		("每天进步一点点，一年就是 365 步。", "成长小提醒"),
		("问问题不是笨，是脑子在长大。", "成长小提醒"),
		("学不会的时候，说明你正在学新东西。", "成长小提醒"),
		("会休息的孩子，才学得更久。", "成长小提醒"),
		("把学到的东西讲给别人听，就真的记住了。", "成长小提醒"),
		("慢慢来，比较快。", "成长小提醒"),
	};

	public EncouragePage(RewardOutcome outcome, AwardResult award,
		Func<Task>? onContinue = null)
	{
		InitializeComponent();
		// This page draws its own close button in the header row.
		NavigationPage.SetHasNavigationBar(this, false);
		_outcome = outcome;
		_award = award;
		_onContinue = onContinue;
		Bind();
	}

	// MAUI 的 Label.Text 非空，留出位置的行也给个空串。
	private void Bind()
	{
		EmojiLabel.Text = _outcome.Emoji;
		TitleLabel.Text = _outcome.Title;
		HeadlineLabel.Text = string.IsNullOrWhiteSpace(_outcome.Headline)
			? "又学会一点点！" : _outcome.Headline;
		DetailLabel.Text = _outcome.Detail;
		CaptionLabel.Text = $"{StarCenter.KindName(_outcome.Kind)} · 今日打卡";

		TotalPill.Text = $"⭐ {_award.Total}";
		AwardLabel.Text = _outcome.HasAward ? $"+{_outcome.Award} 颗星星" : "继续加油！";
		LedgerLabel.Text = $"一共 {_award.Total} 颗 · 今天 {_award.Today} 颗";
		// A streak is shown only from two days onward; a single day leaves the spot empty.
		StreakLabel.Text = _award.Streak >= 2 ? $"🔥 {_award.Streak} 天" : string.Empty;

		EncourageLabel.Text = string.IsNullOrWhiteSpace(_outcome.Encourage)
			? BuildFallback() : _outcome.Encourage;

		// The quote changes once per second of system uptime. TickCount turns negative after about
		// 24.9 days, so Abs keeps the index valid; dividing by 1000 first means Abs never sees
		// int.MinValue. Example: 7,500 ms gives 7 % 12 = 7.
		var pick = Quotes[Math.Abs(Environment.TickCount / 1000) % Quotes.Length];
		QuoteLabel.Text = "“" + pick.Text + "”";
		QuoteFromLabel.Text = "—— " + pick.From;

		BuildGoal();
		BuildBadges();
	}

	// 鼓励语为空时的本地兜底。
	private string BuildFallback()
		=> "学习不是比谁快，而是比谁能坚持。今天你来了，就已经赢过昨天的自己。";

	// 每天两次的小目标；达成即庆祝。
	private void BuildGoal()
	{
		// Only the latest 80 records are scanned. The displayed count is capped at the goal, while
		// the reached check uses the real count.
		var today = StarCenter.Recent(80)
			.Count(r => r.Kind == "learn" && r.Time.Date == DateTime.Today);
		GoalCount.Text = $"{Math.Min(today, DailyGoal)} / {DailyGoal} 次";
		if (today >= DailyGoal)
		{
			GoalTitle.Text = "今日小目标 · 已达成 🎉";
			GoalHint.Text = "了不起！今天的学习目标完成了，可以放心去玩啦。";
			GoalFill.Color = Color.FromArgb("#66BB6A");
		}
		else
		{
			GoalTitle.Text = "今日小目标";
			GoalHint.Text = today == 0 ? "今天还没开始，学一次试试？" : "再来一次就达成今天的小目标啦。";
			GoalFill.Color = Color.FromArgb("#64B5F6");
		}
	}

	private void BuildBadges()
	{
		BadgeHost.Children.Clear();
		var list = _award.NewBadges;
		BadgeHost.IsVisible = list.Count > 0;
		if (list.Count == 0) return;

		BadgeHost.Children.Add(new Label
		{
			Text = "🎖️ 解锁新勋章",
			FontSize = 15,
			FontAttributes = FontAttributes.Bold,
			TextColor = Color.FromArgb("#3E4A63"),
			Margin = new Thickness(4, 4, 0, 0),
		});
		foreach (var b in list)
		{
			var card = new Frame
			{
				Padding = new Thickness(14, 10),
				CornerRadius = 16,
				HasShadow = false,
				BackgroundColor = Color.FromArgb("#FFF3C4"),
				BorderColor = Color.FromArgb("#FFD54F"),
				Content = new HorizontalStackLayout
				{
					Spacing = 10,
					Children =
					{
						new Label { Text = b.Emoji, FontSize = 26, VerticalOptions = LayoutOptions.Center },
						new VerticalStackLayout
						{
							Spacing = 1,
							VerticalOptions = LayoutOptions.Center,
							Children =
							{
								new Label { Text = b.Name, FontSize = 15.5, FontAttributes = FontAttributes.Bold,
									TextColor = Color.FromArgb("#7A5A00") },
								new Label { Text = b.Description, FontSize = 12, TextColor = Color.FromArgb("#9C8646") },
							}
						}
					}
				}
			};
			BadgeHost.Children.Add(card);
		}
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		UpdateGoalBar();
		// OnAppearing runs again when the star board is popped, so the goal bar is refreshed every
		// time but the entrance animation plays only once.
		if (_animated) return;
		_animated = true;
		try
		{
			EmojiBubble.Scale = 0.6;
			EmojiBubble.Opacity = 0;
			await Task.WhenAll(
				EmojiBubble.ScaleTo(1.06, 300, Easing.CubicOut),
				EmojiBubble.FadeTo(1, 240));
			// The settle back to normal size is not awaited, so a failure there is not caught.
			_ = EmojiBubble.ScaleTo(1.0, 120, Easing.CubicIn);
		}
		catch (Exception)
		{
			// 动画失败不影响结算显示。
		}
	}

	private void UpdateGoalBar()
	{
		var today = StarCenter.Recent(80)
			.Count(r => r.Kind == "learn" && r.Time.Date == DateTime.Today);
		double pct = Math.Clamp((double)today / DailyGoal, 0, 1);
		// Before layout, Width is still unset or too small, so 360 is assumed. The 78 taken off
		// covers the surrounding padding. Example: a width of 400 with one session gives 322 × 0.5
		// = 161.
		double full = (Width > 100 ? Width : 360) - 78;
		// The minimum of 6 keeps a sliver visible when no session has been done today.
		GoalFill.WidthRequest = Math.Max(6, full * pct);
	}

	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);
		if (width > 100) UpdateGoalBar();
	}

	private async void OnClose(object? sender, EventArgs e)
		=> await Navigation.PopAsync();

	private async void OnContinue(object? sender, EventArgs e)
	{
		// 先让调用方回到原流程，再退掉鼓励页；
		// 没有回调就直接退回。
		if (_onContinue != null)
		{
			try { await _onContinue(); }
			catch (Exception) { /* 回不去就只退鼓励页 */ }
		}
		// The callback may already have changed the navigation stack, so the page is popped only
		// if it is not the root.
		if (Navigation.NavigationStack.Count > 1) await Navigation.PopAsync();
	}

	private async void OnStarBoard(object? sender, EventArgs e)
		=> await Navigation.PushAsync(new StarBoardPage());
}
