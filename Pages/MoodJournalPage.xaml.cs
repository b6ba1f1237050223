using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

public partial class MoodJournalPage : ContentPage
{
    public MoodJournalPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        // Render runs only when the page is built, so entries added elsewhere appear only on a new
        // instance.
        Render();
    }

    void Render()
    {
        var recent = CareJournal.Recent(14);
        var all = CareJournal.All();

        // trend bars
        TrendHost.Children.Clear();
        // Columns and rows are cleared along with the children so a repeat Render does not leave
        // stale definitions behind.
        TrendHost.ColumnDefinitions.Clear();
        TrendHost.RowDefinitions.Clear();
        TrendHost.RowDefinitions.Add(new RowDefinition(GridLength.Star));

        for (int i = 0; i < recent.Count; i++)
        {
            // Each day's column is added before Grid.SetColumn(col, i), so index i always exists
            // and the 14 days share the width equally.
            TrendHost.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            var (day, entry) = recent[i];

            var col = new VerticalStackLayout
            {
                Spacing = 3,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center
            };

            col.Children.Add(new Label
            {
                Text = entry?.Mood.Emoji ?? "·",
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center
            });
            col.Children.Add(new BoxView
            {
                WidthRequest = 18,
                HeightRequest = entry == null ? 14 : 44,
                CornerRadius = 6,
                Color = entry?.Mood.Color ?? Color.FromArgb("#efeaf0"),
                VerticalOptions = LayoutOptions.End
            });
            col.Children.Add(new Label
            {
                Text = day == DateTime.Today ? "今" : day.Day.ToString(),
                FontSize = 9,
                TextColor = day == DateTime.Today ? Color.FromArgb("#E91E63") : Color.FromArgb("#b0a2ac"),
                HorizontalOptions = LayoutOptions.Center
            });

            Grid.SetColumn(col, i);
            TrendHost.Children.Add(col);
        }

        DaysLabel.Text = all.Count.ToString();
        StreakLabel.Text = CareJournal.Streak().ToString();

        // When several moods tie for the top count, the first group wins. GroupBy keeps
        // first-occurrence order and OrderByDescending is stable, so that is the mood seen
        // earliest in `all`.
        var mostId = all
            .GroupBy(e => e.MoodId)
            .OrderByDescending(g => g.Count())
            .FirstOrDefault();

        // `mostId` is null only when there are no entries.
        MostLabel.Text = mostId == null ? "—" : CareCatalog.MoodOf(mostId.Key).Emoji;

        // a gentle insight, never clinical
        var filled = recent.Count(r => r.Item2 != null);
        if (all.Count == 0)
        {
            InsightLabel.Text = "还没有记录。心情不好说出口的时候，点一个表情就够了——不用解释。";
        }
        else
        {
            var parts = new List<string> { $"最近 14 天你记录了 {filled} 天。" };
            // Sad and lonely moods are counted over every entry, not just the 14-day window, so
            // older entries can still trigger the helpline note. `filled` only covers the window.
            var lonely = all.Count(e => e.MoodId == "lonely");
            var sad = all.Count(e => e.MoodId == "sad");
            if (lonely + sad >= 3)
            {
                parts.Add("「想人」和「难过」出现得比较多。这不代表你不好，只是你最近确实有点累。要不要试试「呼吸放松」，或者打 12355 找个人说说？");
            }
            else if (filled >= 5)
            {
                parts.Add("能坚持记录自己的心情，是很厉害的一件事——很多人一辈子都做不到。");
            }
            else
            {
                parts.Add("想到就来记一下，不用每天都记。");
            }
            // The parts are joined with no separator because each sentence carries its own
            // full-width punctuation.
            InsightLabel.Text = string.Concat(parts);
        }

        // history
        HistoryHost.Children.Clear();
        var ordered = all.OrderByDescending(e => e.Date).ToList();
        if (ordered.Count == 0)
        {
            HistoryHost.Children.Add(new Label
            {
                Text = "还没有记录",
                FontSize = 13,
                TextColor = Color.FromArgb("#b08a98"),
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 16)
            });
            // History is the last section, so returning early skips nothing else.
            return;
        }

        foreach (var e in ordered)
        {
            var row = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 10
            };

            row.Add(new Label { Text = e.Mood.Emoji, FontSize = 24, VerticalOptions = LayoutOptions.Center }, 0, 0);

            var mid = new VerticalStackLayout { Spacing = 1 };
            mid.Children.Add(new Label
            {
                Text = e.Mood.Label,
                FontSize = 14.5,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#5d3a47")
            });
            if (!string.IsNullOrWhiteSpace(e.Note))
            {
                mid.Children.Add(new Label
                {
                    Text = e.Note,
                    FontSize = 12,
                    TextColor = Color.FromArgb("#8a7b84"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2
                });
            }
            row.Add(mid, 1, 0);

            row.Add(new Label
            {
                Text = e.Date.Length >= 10 ? e.Date.Substring(5) : e.Date,
                FontSize = 11.5,
                TextColor = Color.FromArgb("#b0a2ac"),
                VerticalOptions = LayoutOptions.Center
            }, 2, 0);

            HistoryHost.Children.Add(new Frame
            {
                Padding = new Thickness(12, 10),
                CornerRadius = 16,
                HasShadow = false,
                BackgroundColor = Colors.White,
                BorderColor = Colors.Transparent,
                Content = row
            });
        }
    }

    async void OnBack(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
