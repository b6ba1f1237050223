using System.Collections.ObjectModel;
using KidsSafeDesktop.Controls;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

public partial class GamesHubPage : ContentPage
{
    private readonly GamesHubViewModel _vm;
    private readonly ObservableCollection<LauncherItem> _tiles = new();

    private static readonly (string File, string Emoji, string Name)[] WebGames = new[]
    {
        ("plane_war.html","🚀","雷霆战机"),
        ("gomoku.html","🎯","欢乐五子棋"),
        ("snake_kids.html","🐍","贪吃蛇大冒险"),
        ("gem_match.html","💎","萌趣宝石消消乐"),
        ("animal_chess.html","🦁","森林斗兽棋"),
        ("chinese_chess.html","♟️","中国象棋"),
        ("penguin_hit.html","🐧","冰雪打企鹅"),
        ("make_ten.html","🔟","萌趣凑十消消乐"),
        ("math_pilot.html","🛩️","算术小飞行员"),
        ("poem_puzzle.html","📜","点字成诗大闯关"),
        ("radical_merge.html","🧩","汉字合体消消乐"),
        ("word_balloon.html","🎈","听音识字打气球"),
        ("pictograph_match.html","🖼️","象形字翻翻看"),
        ("car_rush.html","🚗","小汽车大冒险"),
        ("light_puzzle.html","💡","光线宝石解谜"),
    };

    private GameFilter _filter = GameFilter.All;

    public GamesHubPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new GamesHubViewModel();
        BindingContext = _vm;

        BuildTiles();
        GamesGrid.ItemsSource = _tiles;
        // Paints the buttons for the starting difficulty and filter, because the XAML gives them
        // no colours of their own.
        UpdateDifficultyButtons();
        UpdateFilterButtons();
    }

    private void BuildTiles()
    {
        // Rebuilding in place keeps the same collection bound to GamesGrid, so the grid updates
        // through collection change notifications and ItemsSource is never reassigned.
        _tiles.Clear();

        // Built-in tiles are shown for All and Builtin, web tiles for All and Web; the two blocks
        // keep built-in tiles ahead of web tiles.
        if (_filter != GameFilter.Web)
        {
            foreach (var g in _vm.Games)
            {
                // Copies the game type into a local so each Launch lambda keeps its own tile's
                // type.
                var type = g.Type; // 按闭包捕获（避免循环变量）
                _tiles.Add(new LauncherItem
                {
                    Name = g.Title,
                    Emoji = g.Emoji,
                    Accent = Color.FromArgb(g.Color),
                    Launch = () => { var page = PageFor(type); RewardWatcher.Attach(page, g); Nav(page); },
                });
            }
        }

        if (_filter != GameFilter.Builtin)
        {
            foreach (var (file, emoji, name) in WebGames)
            {
                // Web game files are resolved under the "pages/" folder, e.g. "gomoku.html"
                // becomes "pages/gomoku.html".
                var f = "pages/" + file;
                // The page title joins emoji and name with a space, e.g. "🎯 欢乐五子棋", while the tile
                // shows them separately.
                var title = $"{emoji} {name}";
                _tiles.Add(new LauncherItem
                {
                    Name = name,
                    Emoji = emoji,
                    Accent = Color.FromArgb("#5C6BC0"),
                    Launch = () => Nav(new PlaylandPage(f, title)),
                });
            }
        }
    }

    /// <summary>
    /// Maps each built-in game type to a fresh page instance; any type not listed falls back to the
    /// picture-word game.
    /// </summary>
    private static ContentPage PageFor(GameType type)
    {
        return type switch
        {
            GameType.PictureWord => new PictureWordGamePage(),
            GameType.Counting => new CountingGamePage(),
            GameType.Matching => new MatchingGamePage(),
            GameType.FindColor => new FindColorGamePage(),
            GameType.Listen => new ListenGamePage(),
            GameType.LinkMatch => new LinkMatchGamePage(),
            GameType.Maze => new MazeGamePage(),
            GameType.SafetyQuiz => new SafetyQuizGamePage(),
            GameType.Doodle => new DoodleGamePage(),
            GameType.FishEat => new FishGamePage(),
            GameType.Arithmetic => new MathGamePage(),
            GameType.Sudoku => new SudokuGamePage(),
            GameType.HappyLiteracy => new HappyLiteracyPage(),
            GameType.PinyinLiteracy => new PinyinLiteracyPage(),
            GameType.EncyclopediaQuiz => new EncyclopediaQuizGamePage(),
            GameType.WhackMole => new WhackMoleGamePage(),
            GameType.Typing => new TypingGamePage(),
            GameType.Balloon => new BalloonGamePage(),
            GameType.Go => new GoGamePage(),
            GameType.MindRead => new MindReadGamePage(),
            GameType.Tetris => new TetrisGamePage(),
            _ => new PictureWordGamePage()
        };
    }

    private void Nav(Page page) => NavFx.Push(Navigation, page);

    private async void OnGameTapped(object? sender, LauncherItem item)
    {
        // A tile with no Launch action does nothing when tapped.
        item.Launch?.Invoke();
    }

    private void OnBack(object? sender, EventArgs e) => Navigation.PopAsync();

    private void OnDifficultyClicked(object? sender, EventArgs e)
    {
        if (sender is Button btn)
        {
            // Any button that is neither Easy nor Medium counts as Hard, so this handler must only
            // be wired to the three difficulty buttons.
            var diff = btn == BtnEasy ? GameDifficulty.Easy
                     : btn == BtnMedium ? GameDifficulty.Medium : GameDifficulty.Hard;
            _vm.Difficulty = diff;
            UpdateDifficultyButtons();
        }
    }

    private void UpdateDifficultyButtons()
    {
        // The selected difficulty gets the filled purple style and the others white, so exactly
        // one button looks active.
        BtnEasy.BackgroundColor = _vm.Difficulty == GameDifficulty.Easy
            ? Color.FromArgb("#7E57C2") : Colors.White;
        BtnMedium.BackgroundColor = _vm.Difficulty == GameDifficulty.Medium
            ? Color.FromArgb("#7E57C2") : Colors.White;
        BtnHard.BackgroundColor = _vm.Difficulty == GameDifficulty.Hard
            ? Color.FromArgb("#7E57C2") : Colors.White;

        BtnEasy.TextColor = _vm.Difficulty == GameDifficulty.Easy ? Colors.White : Color.FromArgb("#4A148C");
        BtnMedium.TextColor = _vm.Difficulty == GameDifficulty.Medium ? Colors.White : Color.FromArgb("#4A148C");
        BtnHard.TextColor = _vm.Difficulty == GameDifficulty.Hard ? Colors.White : Color.FromArgb("#4A148C");
    }

    private void OnFilterClicked(object? sender, EventArgs e)
    {
        if (sender is Button btn)
        {
            // Any sender other than the Builtin or Web button selects All.
            _filter = btn == BtnBuiltin ? GameFilter.Builtin
                    : btn == BtnWeb ? GameFilter.Web : GameFilter.All;
            BuildTiles();
            UpdateFilterButtons();
        }
    }

    private void UpdateFilterButtons()
    {
        var on = Color.FromArgb("#7E57C2");
        var onText = Colors.White;
        var off = Colors.White;
        var offText = Color.FromArgb("#4A148C");

        BtnAll.BackgroundColor = _filter == GameFilter.All ? on : off;
        BtnBuiltin.BackgroundColor = _filter == GameFilter.Builtin ? on : off;
        BtnWeb.BackgroundColor = _filter == GameFilter.Web ? on : off;

        BtnAll.TextColor = _filter == GameFilter.All ? onText : offText;
        BtnBuiltin.TextColor = _filter == GameFilter.Builtin ? onText : offText;
        BtnWeb.TextColor = _filter == GameFilter.Web ? onText : offText;
    }

    private async void OnLeaderboard(object? sender, EventArgs e)
    {
        await Navigation.PushAsync(new LeaderboardPage());
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Unsubscribes so a hidden hub page, which stays in the navigation stack under a game,
        // does not push its own lockout page on top of whatever is showing now.
        ServiceProvider.Get<Services.IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ServiceProvider.Get<Services.IScreenTimeService>().LimitReached += OnLimitReached;
        // Handles a limit reached while another page was on top: the event fired with no handler
        // attached here, so the state is checked directly on return.
        if (ServiceProvider.Get<Services.IScreenTimeService>().IsLockedOut)
            _ = GoLockoutAsync();
    }

    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // Guards against stacking a second lockout page when both the OnAppearing check and the
        // LimitReached event fire, or the event fires more than once.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }

    private enum GameFilter
    {
        All = 0,
        Builtin = 1,
        Web = 2,
    }
}
