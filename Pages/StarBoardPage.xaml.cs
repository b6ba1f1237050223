using System;
using System.Collections.Generic;
using System.Linq;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 星星墙：总星星、今天、连续天数、勋章、最近记录。
/// 数据来自本地 StarCenter。
/// </summary>
public partial class StarBoardPage : ContentPage
{
    public StarBoardPage()
    {
        InitializeComponent();
        // The page draws its own yellow header with a back button, so the built-in navigation bar
        // is hidden.
        NavigationPage.SetHasNavigationBar(this, false);
    }

    /// <summary>
    /// Rendering on every appearance, not once in the constructor, picks up stars earned in games
    /// visited since this page was last shown.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        Render();
    }

    private void Render()
    {
        var total = StarCenter.Total;
        var badges = StarCenter.Badges();
        // Counted from the same list that is rendered, so the "unlocked / total" summary always
        // matches the cells on the wall.
        var unlocked = badges.Count(b => b.Unlocked);

        TotalLabel.Text = total.ToString();
        TodayLabel.Text = StarCenter.Today.ToString();
        StreakLabel.Text = $"{StarCenter.Streak} 天";
        SubLabel.Text = $"玩过 {StarCenter.DistinctGamesPlayed} 款游戏 · 记录保存在本机";
        BadgeSummaryLabel.Text = $"已解锁 {unlocked} / {badges.Count} 枚";

        RenderBadges(badges);
        RenderRecords();
    }

    private void RenderBadges(List<StarBadge> badges)
    {
        // Cells are rebuilt from scratch on each render; without clearing, every return to the
        // page would append a second copy of every badge.
        BadgeHost.Children.Clear();
        foreach (var badge in badges)
        {
            var cell = new Frame
            {
                Padding = new Thickness(6, 10),
                CornerRadius = 16,
                HasShadow = false,
                BackgroundColor = badge.Unlocked ? Color.FromArgb("#FFFFFF") : Color.FromArgb("#F7F4EC"),
                BorderColor = badge.Unlocked ? Color.FromArgb("#FFD54F") : Color.FromArgb("#EAE3D2"),
                WidthRequest = 104,
                Margin = new Thickness(0, 0, 8, 8),
            };
            cell.Content = new VerticalStackLayout
            {
                Spacing = 3,
                Children =
                {
                    new Label { Text = badge.LockEmoji, FontSize = 25, HorizontalOptions = LayoutOptions.Center,
                        Opacity = badge.Unlocked ? 1 : 0.45 },
                    new Label { Text = badge.Name, FontSize = 12, FontAttributes = FontAttributes.Bold,
                        TextColor = badge.Unlocked ? Color.FromArgb("#6B5A2A") : Color.FromArgb("#A79878"),
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        LineBreakMode = LineBreakMode.TailTruncation },
                    new Label { Text = badge.StateText, FontSize = 10,
                        TextColor = Color.FromArgb("#A79878"),
                        HorizontalOptions = LayoutOptions.Center },
                },
            };

            var tap = new TapGestureRecognizer();
            // The handler captures this loop's badge, so each cell's dialog shows its own
            // description and progress as they were at render time.
            tap.Tapped += async (_, _) =>
            {
                // Locked badges show their progress in the dialog, since the cell itself only
                // shows the short state text.
                string state = badge.Unlocked ? "已获得 ✓" : "还没解锁，进度：" + badge.Progress;
                await DisplayAlert(badge.Emoji + " " + badge.Name, badge.Description + "\n\n" + state, "好");
            };
            cell.GestureRecognizers.Add(tap);
            BadgeHost.Children.Add(cell);
        }
    }

    private void RenderRecords()
    {
        // Cleared for the same reason as the badge wall, so repeated renders don't stack old rows
        // above new ones.
        RecordHost.Children.Clear();
        // Only the latest 20 records are listed, which bounds how many rows a render builds.
        var records = StarCenter.Recent(20);
        // With no records, a hint label takes the list's place and the row loop is skipped.
        if (records.Count == 0)
        {
            RecordHost.Children.Add(new Label
            {
                Text = "还没有记录。去玩一局游戏，或者学一次吧～",
                FontSize = 13,
                TextColor = Color.FromArgb("#9C8A5A"),
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 16),
            });
            return;
        }
        foreach (var record in records)
        {
            var row = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                },
                ColumnSpacing = 12,
            };
            row.Add(new Label
            {
                Text = record.Emoji,
                FontSize = 22,
                VerticalOptions = LayoutOptions.Center,
            }, column: 0);
            var text = new VerticalStackLayout { Spacing = 1, VerticalOptions = LayoutOptions.Center };
            text.Add(new Label { Text = record.Title, FontSize = 14.5, FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#5D4E2A"), LineBreakMode = LineBreakMode.TailTruncation });
            text.Add(new Label { Text = StarCenter.KindName(record.Kind) + " · " + record.TimeText,
                FontSize = 11, TextColor = Color.FromArgb("#9C8A5A") });
            row.Add(text, column: 1);
            row.Add(new Label
            {
                Text = record.StarsText,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#EF6C00"),
                VerticalOptions = LayoutOptions.Center,
            }, column: 2);

            RecordHost.Children.Add(new Frame
            {
                Padding = new Thickness(12, 10),
                CornerRadius = 16,
                HasShadow = false,
                BackgroundColor = Colors.White,
                BorderColor = Colors.Transparent,
                Content = row,
            });
        }
    }

    private async void OnBack(object sender, EventArgs e) => await Navigation.PopAsync();

    /// <summary>
    /// Runs only after the parent confirms; declining returns before StarCenter.Reset, so nothing
    /// is cleared by a dismissed dialog.
    /// </summary>
    private async void OnReset(object sender, EventArgs e)
    {
        bool confirmed = await DisplayAlert("清空星星记录？",
            "会把星星总数、勋章和记录全部清零。\n\n只影响这台设备，做完不能恢复。",
            "清空", "算了");
        if (!confirmed) return;
        StarCenter.Reset();
        // Re-render right after the reset so the labels, badge wall and record list show the
        // cleared state without leaving the page.
        Render();
    }
}
