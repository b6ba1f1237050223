using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

/// <summary>孩子看的媒体中心：听、看、读和故事屋四个标签</summary>
public partial class MediaHubPage : ContentPage
{
    private readonly MediaHubViewModel _vm;
    private readonly IStoryService _story;
    private bool _miniSpinning;
    private bool _categoriesLoaded;

    public MediaHubPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new MediaHubViewModel(ServiceProvider.Get<IContentService>());
        _story = ServiceProvider.Get<IStoryService>();
        BindingContext = _vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        ThemeService.Instance.Init();
        UpdateTabs();
        UpdateOnlineBadge();
        // The handler is attached on every appearance and removed in OnDisappearing, so it is
        // attached only once while the page is shown.
        PlaybackHub.StateChanged += OnPlaybackStateChanged;
        // The player page may have changed the hub while this page was covered.
        RefreshMiniPlayer();
        // Content loads only the first time; later appearances reuse the groups already held by
        // the view model.
        if (_vm.AudioGroups.Count == 0)
        {
            LoadingRing.IsVisible = true;
            LoadingRing.IsRunning = true;
            await _vm.InitializeAsync();
            LoadingRing.IsRunning = false;
            LoadingRing.IsVisible = false;
            RefreshMiniPlayer();
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        PlaybackHub.StateChanged -= OnPlaybackStateChanged;
        // Stopping here ends the repeating spin animation when the page is not showing.
        StopMiniSpin();
    }

    private void UpdateOnlineBadge()
    {
        var online = ServiceProvider.Get<IContentService>().OnlineEnabled;
        OnlineBadge.Text = online ? "🌐 在线" : "📦 离线";
        OnlineBadge.TextColor = online ? Colors.Teal : Color.FromArgb("#00897B");
    }

    // ---------- 标签切换 ----------

    private void OnTabAudio(object sender, EventArgs e) { _vm.SelectedTab = 0; UpdateTabs(); }
    private void OnTabVideo(object sender, EventArgs e) { _vm.SelectedTab = 1; UpdateTabs(); }
    /// <summary>
    /// Story uses index 3 and article uses 2, although article is the last tab button. UpdateTabs
    /// and the panels rely on this mapping.
    /// </summary>
    private void OnTabStory(object sender, EventArgs e) { _vm.SelectedTab = 3; UpdateTabs(); EnsureStoryLoaded(); }
    private void OnTabArticle(object sender, EventArgs e) { _vm.SelectedTab = 2; UpdateTabs(); }

    /// <summary>
    /// Exactly one panel is visible at a time. The selected tab gets its accent colour and every
    /// other tab stays grey.
    /// </summary>
    private void UpdateTabs()
    {
        PanelAudio.IsVisible = _vm.SelectedTab == 0;
        PanelVideo.IsVisible = _vm.SelectedTab == 1;
        PanelArticle.IsVisible = _vm.SelectedTab == 2;
        PanelStory.IsVisible = _vm.SelectedTab == 3;

        TabAudio.BackgroundColor = _vm.SelectedTab == 0 ? Color.FromArgb("#FF7043") : Color.FromArgb("#E0E0E0");
        TabAudio.TextColor = _vm.SelectedTab == 0 ? Colors.White : Color.FromArgb("#555555");
        TabVideo.BackgroundColor = _vm.SelectedTab == 1 ? Color.FromArgb("#42A5F5") : Color.FromArgb("#E0E0E0");
        TabVideo.TextColor = _vm.SelectedTab == 1 ? Colors.White : Color.FromArgb("#555555");
        TabStory.BackgroundColor = _vm.SelectedTab == 3 ? Color.FromArgb("#AB47BC") : Color.FromArgb("#E0E0E0");
        TabStory.TextColor = _vm.SelectedTab == 3 ? Colors.White : Color.FromArgb("#555555");
        TabArticle.BackgroundColor = _vm.SelectedTab == 2 ? Color.FromArgb("#66BB6A") : Color.FromArgb("#E0E0E0");
        TabArticle.TextColor = _vm.SelectedTab == 2 ? Colors.White : Color.FromArgb("#555555");
    }

    // ---------- 故事屋 ----------

    private async void EnsureStoryLoaded()
    {
        // The flag is set before the await so repeated taps on the story tab while categories are
        // loading start only one load.
        if (_categoriesLoaded) return;
        _categoriesLoaded = true;

        // When online content is off, the flag stays set, so this page instance shows the hint and
        // never retries, even if the setting changes later.
        if (!_story.OnlineEnabled)
        {
            ShowStoryHint("📡 故事屋需要开启「在线内容」：\n在家长设置里填写服务器地址，并打开在线内容开关。");
            return;
        }

        StoryLoading.IsVisible = true;
        StoryLoading.IsRunning = true;
        var categories = await _story.GetCategoriesAsync();
        StoryLoading.IsRunning = false;
        StoryLoading.IsVisible = false;

        // An empty result clears the flag so the next tap on the story tab tries the load again.
        if (categories.Count == 0)
        {
            _categoriesLoaded = false;
            ShowStoryHint("😢 暂时没有拿到故事分类，请稍后重试，\n或确认服务器能连接外网。");
            return;
        }

        StoryHint.IsVisible = false;
        // Clearing first keeps the cards from piling up if categories are ever loaded a second
        // time.
        CategoryList.Children.Clear();
        foreach (var c in categories)
        {
            // 分类卡片：点开进入该分类下的故事列表
            var card = new Frame
            {
                CornerRadius = 20,
                HasShadow = false,
                Padding = new Thickness(14, 12),
                BackgroundColor = Color.FromArgb("#F3E5F5"),
                BorderColor = Colors.Transparent
            };
            var row = new HorizontalStackLayout { Spacing = 12, VerticalOptions = LayoutOptions.Center };
            row.Children.Add(new Frame
            {
                WidthRequest = 46, HeightRequest = 46, CornerRadius = 23,
                Padding = 0, HasShadow = false, BackgroundColor = Color.FromArgb("#AB47BC"),
                Content = new Label { Text = c.Emoji, FontSize = 24, HorizontalOptions = LayoutOptions.Center,
                                      VerticalOptions = LayoutOptions.Center, TextColor = Colors.White }
            });
            var text = new VerticalStackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center };
            text.Children.Add(new Label { Text = c.Name, FontSize = 18, FontAttributes = FontAttributes.Bold,
                                            TextColor = Color.FromArgb("#4A148C") });
            text.Children.Add(new Label { Text = "点开听故事", FontSize = 12, TextColor = Color.FromArgb("#8E24AA") });
            row.Children.Add(text);
            card.Content = row;

            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // Each foreach pass has its own c, so every card opens its own category rather than
            // the last one.
            tap.Tapped += (_, _) =>
            {
                ServiceProvider.Get<ISoundService>().PlayClick();
                Navigation.PushAsync(new StoryListPage(c.Id, c.Name, c.Emoji));
            };
            card.GestureRecognizers.Add(tap);
            CategoryList.Children.Add(card);
        }
    }

    private void ShowStoryHint(string text)
    {
        StoryHint.Text = text;
        StoryHint.IsVisible = true;
    }

    private async void OnStorySearch(object sender, EventArgs e)
    {
        // A null or whitespace-only search does nothing.
        var keyword = (StorySearch.Text ?? "").Trim();
        if (keyword.Length == 0) return;
        ServiceProvider.Get<ISoundService>().PlayClick();
        await Navigation.PushAsync(new StoryListPage(keyword));
    }

    // ---------- 进入播放 ----------

    private async void OnAudioTapped(object sender, EventArgs e)
    {
        if (sender is not View v || v.BindingContext is not KidsAudioItem item) return;
        ServiceProvider.Get<ISoundService>().PlayClick();
        // The audio player takes the whole group along with the tapped item. A tapped item found
        // in no group opens nothing.
        var group = _vm.AudioGroups.FirstOrDefault(g => g.Items.Contains(item));
        if (group == null) return;
        await NavFx.PushAfterPressAsync(Navigation, v, () => new AudioPlayerPage(group, item));
    }

    private async void OnVideoTapped(object sender, EventArgs e)
    {
        if (sender is not View v || v.BindingContext is not ContentItem item) return;
        ServiceProvider.Get<ISoundService>().PlayClick();
        await NavFx.PushAfterPressAsync(Navigation, v, () => new VideoPlayerPage(item));
    }

    private async void OnArticleTapped(object sender, EventArgs e)
    {
        if (sender is not View v || v.BindingContext is not ContentItem item) return;
        ServiceProvider.Get<ISoundService>().PlayClick();
        await NavFx.PushAfterPressAsync(Navigation, v, () => new ArticleReaderPage(item));
    }

    // ---------- 迷你播放器 ----------

    private void OnMiniTapped(object sender, EventArgs e)
    {
        ServiceProvider.Get<ISoundService>().PlayClick();
        PlaybackHub.Reopen();
    }

    private void OnPlaybackStateChanged(object? sender, EventArgs e) => RefreshMiniPlayer();

    private void RefreshMiniPlayer()
    {
        // With nothing loaded in the hub, the mini player is hidden and its icon is reset.
        if (!PlaybackHub.HasItem)
        {
            MiniPlayer.IsVisible = false;
            StopMiniSpin();
            return;
        }
        MiniPlayer.IsVisible = true;
        // If the hub gives no emoji or title, the mini player falls back to a music note and a
        // blank title.
        MiniIcon.Text = PlaybackHub.CurrentEmoji ?? "🎵";
        MiniTitle.Text = PlaybackHub.CurrentTitle ?? string.Empty;
        MiniState.Text = PlaybackHub.IsPlaying ? "正在播放" : "已暂停";
        if (PlaybackHub.IsPlaying) StartMiniSpin(); else StopMiniSpin();
    }

    private void StartMiniSpin()
    {
        // The guard stops a second animation from being committed while one is already running.
        if (_miniSpinning) return;
        _miniSpinning = true;
        // One turn takes 3000 ms, which is 120 degrees per second. The repeat callback reads
        // _miniSpinning, so clearing the flag ends the loop after the current turn.
        new Animation(v => MiniIcon.Rotation = v, 0, 360).Commit(
            this, "miniSpin", length: 3000, easing: Easing.Linear,
            repeat: () => _miniSpinning);
    }

    private void StopMiniSpin()
    {
        _miniSpinning = false;
        // Aborting the animation and setting rotation back to 0 leaves the icon upright, not stuck
        // at a partial angle.
        this.AbortAnimation("miniSpin");
        MiniIcon.Rotation = 0;
    }

    private async void OnBack(object sender, EventArgs e) => await Navigation.PopAsync();
}
