using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Pages;

// 故事屋（产品核心：给孩子听的温柔故事）。
public partial class StoryHousePage : ContentPage
{
    const string FavKey = "story_fav_v1";

    string _category = "全部";
    string _search = string.Empty;
    bool _favOnly;

    public StoryHousePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        KidsSafeDesktop.Helpers.LearnCheckIn.Attach(this, "故事屋", "🌙", "story_house", 2, "在故事屋听故事");
        BuildChips();
        Render();
    }

    // —— 收藏（本机 Preferences，存 id 串）——
    public static HashSet<string> Favorites()
    {
        // Favourites are stored as one comma-joined id string, so an id containing a comma would
        // split into two entries. Empty segments are dropped. Any storage failure yields an empty
        // set rather than an exception.
        try { return new HashSet<string>((Microsoft.Maui.Storage.Preferences.Get(FavKey, string.Empty) ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries)); }
        catch { return new HashSet<string>(); }
    }

    public static bool IsFavorite(string id) => Favorites().Contains(id);

    /// <summary>
    /// Returns the new state: true when the id was added, false when removed.
    /// </summary>
    public static bool ToggleFavorite(string id)
    {
        var f = Favorites();
        var on = !f.Contains(id);
        if (on) f.Add(id); else f.Remove(id);
        // Write failures are swallowed, so the returned state can differ from what is stored. Set
        // order is not kept, so the saved string may reorder ids.
        try { Microsoft.Maui.Storage.Preferences.Set(FavKey, string.Join(',', f)); } catch { }
        return on;
    }

    void BuildChips()
    {
        ChipBar.Children.Clear();
        foreach (var cat in StoryHouseCatalog.Categories)
        {
            var b = new Button
            {
                Text = cat == "全部" ? "✨ 全部" : cat,
                FontSize = 13,
                HeightRequest = 36,
                Padding = new Thickness(14, 0),
                CornerRadius = 18,
                CommandParameter = cat,
            };
            // Chip highlighting finds the active chip by comparing CommandParameter with
            // _category, so each chip's parameter must stay the raw category name.
            b.Clicked += (_, _) => { _category = cat; StyleChips(); Render(); };
            ChipBar.Children.Add(b);
        }
        StyleChips();
    }

    void StyleChips()
    {
        foreach (var v in ChipBar.Children)
        {
            if (v is not Button b) continue;
            var on = b.CommandParameter as string == _category;
            b.BackgroundColor = on ? Color.FromArgb("#8AB4FF") : Color.FromArgb("#1C244E");
            b.TextColor = on ? Color.FromArgb("#0A0E2A") : Color.FromArgb("#AAB2D8");
            b.FontAttributes = on ? FontAttributes.Bold : FontAttributes.None;
        }
    }

    void Render()
    {
        var view = StoryHouseCatalog.ByCategory(_category);

        if (!string.IsNullOrWhiteSpace(_search))
        {
            var q = _search.Trim();
            // Filters apply in order: category, then trimmed case-insensitive search on title or
            // summary, then favourites. Whitespace-only input counts as no search.
            view = view.Where(s => s.Title.Contains(q, StringComparison.OrdinalIgnoreCase)
                                || s.Summary.Contains(q, StringComparison.OrdinalIgnoreCase)).ToList();
        }
        if (_favOnly)
        {
            // Favourites are re-read from Preferences on each render, so toggles made on the
            // player page show up here.
            var favs = Favorites();
            view = view.Where(s => favs.Contains(s.Id)).ToList();
        }

        StoryList.ItemsSource = view;
        SubtleLabel.Text = _favOnly ? $"我的收藏 · {view.Count} 个故事" : $"共 {view.Count} 个故事，点一下就能听";
        FavBtn.Text = _favOnly ? "⭐" : "☆";
        FavBtn.BackgroundColor = _favOnly ? Color.FromArgb("#FFD98A") : Color.FromArgb("#1C244E");
        FavBtn.TextColor = _favOnly ? Color.FromArgb("#3A2C00") : Color.FromArgb("#FFE9A8");
    }

    void OnSearchChanged(object sender, TextChangedEventArgs e)
    {
        _search = e.NewTextValue ?? string.Empty;
        Render();
    }

    void OnToggleFavFilter(object sender, EventArgs e)
    {
        _favOnly = !_favOnly;
        Render();
    }

    async void OnStoryTapped(object sender, TappedEventArgs e)
    {
        // The tap handler sits on the template's outer Frame, whose BindingContext is the story.
        if (sender is not Microsoft.Maui.Controls.Frame f || f.BindingContext is not BedtimeStory story) return;
        await Navigation.PushAsync(new StoryPlayerPage(story));
    }

    async void OnBack(object sender, EventArgs e) => await Navigation.PopAsync();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Re-rendering on return picks up favourite changes made while this page was covered.
        Render();
    }
}
