using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using System.Collections.ObjectModel;

namespace KidsSafeDesktop.Pages;

public partial class StoryListPage : ContentPage
{
    private readonly IStoryService _story;
    private readonly string _mode;     // "category" or "search"
    private readonly int _typeId;
    private readonly string _keyword;
    /// <summary>
    /// Page numbers start at 1; OnLoadMore increments this before each later fetch.
    /// </summary>
    private int _page = 1;
    private bool _loading, _done;

    public ObservableCollection<StorySummary> Stories { get; } = new();

    public StoryListPage(int typeId, string categoryName, string emoji) : this()
    {
        _mode = "category"; _typeId = typeId;
        TitleLabel.Text = emoji + " " + categoryName;
    }

    public StoryListPage(string keyword) : this()
    {
        _mode = "search"; _keyword = keyword;
        TitleLabel.Text = "🔍 " + keyword;
    }

    private StoryListPage()
    {
        InitializeComponent();
        LearnCheckIn.Attach(this, "故事屋", "📖", "story_online", 2, "在故事屋听故事");
        NavigationPage.SetHasNavigationBar(this, false);
        _story = ServiceProvider.Get<IStoryService>();
        BindingContext = this;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Only the first showing fetches, so returning from the reader keeps the loaded list and
        // scroll position.
        if (Stories.Count == 0) await LoadPage(1);
    }

    private async Task LoadPage(int page)
    {
        // Drops overlapping requests, such as a second appearing or a load-more tap while a fetch
        // is still running.
        if (_loading) return;
        _loading = true; Busy.IsVisible = true; Busy.IsRunning = true;
        var list = _mode == "category" ? await _story.GetListAsync(_typeId, page)
                                       : await _story.SearchAsync(_keyword, page);
        Busy.IsRunning = false; Busy.IsVisible = false;
        _loading = false;
        // A null result is treated as an empty page.
        list ??= new();
        // The empty hint shows only when the first page is empty; an empty later page just marks
        // the list done.
        if (page == 1 && list.Count == 0)
        {
            EmptyHint.IsVisible = true; LoadMore.IsVisible = false; return;
        }
        foreach (var s in list) Stories.Add(s);
        CountLabel.Text = $"共 {Stories.Count} 篇";
        // A page shorter than ten items is taken as the last one, so exactly ten more triggers one
        // extra empty fetch.
        if (list.Count < 10) _done = true;
        LoadMore.IsVisible = !_done;
    }

    private async void OnStoryTapped(object? sender, EventArgs e)
    {
        if (sender is not View v || v.BindingContext is not StorySummary s) return;
        ServiceProvider.Get<ISoundService>().PlayClick();
        await Navigation.PushAsync(new StoryReaderPage(s.Id, s.Title, s.Type));
    }

    private async void OnLoadMore(object? sender, EventArgs e)
    {
        if (_loading || _done) return;
        _page++;
        await LoadPage(_page);
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
