using System.Collections.ObjectModel;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels;

/// <summary>
/// Games menu: lists only the games enabled in settings and keeps the chosen difficulty in
/// settings.
/// </summary>
public class GamesHubViewModel : BaseViewModel
{
    private readonly ISettingsService _settings;
    private GameDifficulty _difficulty;
    public GameDifficulty Difficulty
    {
        get => _difficulty;
        set
        {
            // Settings are saved only on a real change; the save is not awaited, so the setter
            // does not wait for it to finish.
            if (SetProperty(ref _difficulty, value))
            {
                _settings.Current.Difficulty = value;
                _settings.SaveAsync();
            }
        }
    }

    public ObservableCollection<GameInfo> Games { get; } = new();
    public ObservableCollection<GameDifficultyItem> Difficulties { get; } = new();

    public GamesHubViewModel()
    {
        _settings = ServiceProvider.Get<ISettingsService>();
        // Sets the field directly, so building the menu does not trigger a save.
        _difficulty = _settings.Current.Difficulty;

        foreach (var g in GameCatalog.All.Where(g => _settings.Current.IsGameEnabled(g.Type)))
            Games.Add(g);

        Difficulties.Add(new GameDifficultyItem(GameDifficulty.Easy));
        Difficulties.Add(new GameDifficultyItem(GameDifficulty.Medium));
        Difficulties.Add(new GameDifficultyItem(GameDifficulty.Hard));
    }

    public string Nickname => _settings.Current.Nickname;
}

public class GameDifficultyItem : BaseViewModel
{
    public GameDifficulty Value { get; }
    public string Label => DifficultyHelper.Label(Value);

    public GameDifficultyItem(GameDifficulty value)
    {
        Value = value;
    }
}
