using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Maui.ApplicationModel;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Pages;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Helpers;

public static partial class RewardWatcher
{
    private sealed class WatchState
    {
        private readonly ContentPage _page;
        private readonly GameInfo _game;
        private bool _shown;

        public INotifyPropertyChanged? Vm { get; set; }

        public WatchState(ContentPage page, GameInfo game)
        {
            _page = page;
            _game = game;
        }

        public void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Finished" && e.PropertyName != "GameOver")
            {
                return;
            }

            if (!ReadBool(sender, e.PropertyName))
            {
                // 新的一局开始了（游戏自己的「再玩一次」），这一局结束时再弹结果页
                _shown = false;
                return;
            }

            if (_shown)
            {
                return;
            }

            _shown = true;
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(650);
                await ShowAsync(sender);
            });
        }

        private async Task ShowAsync(object? vm)
        {
            var (stars, detail, ratio) = Evaluate(vm);

            var outcome = new RewardOutcome
            {
                Kind = "game",
                Emoji = _game.Emoji,
                Title = _game.Title,
                Headline = RewardWatcher.HeadlineFor(stars),
                Detail = detail,
                Stars = stars,
                Award = stars,
                Encourage = RewardWatcher.EncourageFor(stars, _game.Title),
                NextTip = stars >= 4 ? "表现很稳。换更难的难度再试试？" : "多玩两局，你会越来越熟练。",
                SourceId = _game.Type.ToString()
            };

            // 提交到星星中心
            var award = StarCenter.Award("game",
                _game.Type.ToString(), _game.Title, _game.Emoji,
                stars, detail, perfect: ratio >= 0.95);

            // 防抖：如果期间已经离开本页，就不弹结果页
            if (_page.Navigation.NavigationStack.LastOrDefault() != _page)
            {
                return;
            }

            Func<Task>? onReplay = () =>
            {
                try
                {
                    var type = vm?.GetType();
                    var m = type?.GetMethod("Replay") ?? type?.GetMethod("Start");
                    m?.Invoke(vm, null);
                }
                catch (Exception ex)
                {
#if DEBUG
                    System.Diagnostics.Debug.WriteLine($"再玩一局出错: {ex.Message}");
#endif
                }
                _shown = false;
                return Task.CompletedTask;
            };

            await _page.Navigation.PushAsync(new RewardResultPage(outcome, award, onReplay), false);
        }

        private (int stars, string detail, double ratio) Evaluate(object? vm)
        {
            var score = ReadString(vm, "ScoreText");
            var progress = ReadString(vm, "ProgressText");
            var result = ReadString(vm, "ResultText");

            int correct = FirstNumber(score);
            int total = 0;
            var m = RewardWatcher.ProgressRegex().Match(progress ?? string.Empty);
            if (m.Success && int.TryParse(m.Groups[2].Value, out var t))
            {
                total = t;
            }

            double ratio = 0;
            if (correct > 0 && total > 0 && correct <= total)
            {
                ratio = (double)correct / total;
            }

            var stars = ratio > 0
                ? StarCenter.StarsFromRatio(ratio)
                : (correct > 0 ? 3 : 2);

            string detail;
            if (!string.IsNullOrWhiteSpace(result) && result!.Length <= 40)
            {
                detail = result!;
            }
            else if (!string.IsNullOrWhiteSpace(score) && total > 0)
            {
                detail = $"答对 {correct} / {total}，拿到 {correct} 分";
            }
            else if (!string.IsNullOrWhiteSpace(score))
            {
                detail = score!;
            }
            else
            {
                detail = "完成了一局";
            }
            return (stars, detail, ratio);
        }
    }

    [GeneratedRegex(@"第\s*(\d+)\s*[/／]\s*(\d+)")]
    private static partial Regex ProgressRegex();

    [GeneratedRegex(@"(\d+)")]
    private static partial Regex NumberRegex();

    /// <summary>在游戏页的 BindingContext 上挂监听，识别一局的"打完了"状态。</summary>
    public static void Attach(ContentPage page, GameInfo game)
    {
        if (page is null || game is null)
        {
            return;
        }

        var state = new WatchState(page, game);

        void HookVm()
        {
            if (page.BindingContext is INotifyPropertyChanged vm)
            {
                vm.PropertyChanged -= state.OnPropertyChanged;
                vm.PropertyChanged += state.OnPropertyChanged;
                state.Vm = vm;
            }
        }

        HookVm();
        page.BindingContextChanged += (_, _) => HookVm();

        page.Disappearing += (_, _) =>
        {
            if (page.Navigation.NavigationStack.Contains(page))
            {
                return; // 结果页覆盖着
            }
            if (state.Vm is not null)
            {
                state.Vm.PropertyChanged -= state.OnPropertyChanged;
            }
        };
    }

    /// <summary>由游戏自己算好星数时直接弹出结果页。</summary>
    public static async Task ShowForGameAsync(Page host, GameInfo game, int stars, string detail,
        string? encourage = null, Func<Task>? onReplay = null)
    {
        stars = Math.Clamp(stars, 1, 5);

        var outcome = new RewardOutcome
        {
            Kind = "game",
            Emoji = game.Emoji,
            Title = game.Title,
            Headline = HeadlineFor(stars),
            Detail = detail,
            Stars = stars,
            Award = stars,
            Encourage = encourage ?? EncourageFor(stars, game.Title),
            NextTip = stars >= 4 ? "试试更难的一档，挑战一下自己。" : "再玩一局，熟悉了就会更顺。",
            SourceId = game.Type.ToString()
        };

        var award = StarCenter.Award("game",
            game.Type.ToString(), game.Title, game.Emoji,
            stars, detail, perfect: stars >= 5);

        if (host.Navigation.NavigationStack.LastOrDefault() != host)
        {
            return;
        }

        await host.Navigation.PushAsync(new RewardResultPage(outcome, award, onReplay), false);
    }

    private static string HeadlineFor(int stars) => stars switch
    {
        5 => "满分！太厉害了",
        4 => "干得漂亮！",
        3 => "不错哦！",
        2 => "有进步！",
        _ => "继续加油！"
    };

    private static string EncourageFor(int stars, string game) => stars switch
    {
        5 => $"「{game}」这一局几乎没错，说明你已经掌握了。要不要挑战更难的？",
        4 => "只差一点点就满分，说明方法是对的，再稳一点就好。",
        3 => "完成一局就是一次练习。玩得开心，比赢更重要。",
        2 => "有点难对不对？没关系，多试几次脑子就记住了。",
        _ => "愿意坐下来试一次，就已经很勇敢了。"
    };

    private static bool ReadBool(object? vm, string prop)
    {
        try
        {
            var v = vm?.GetType().GetProperty(prop)?.GetValue(vm);
            return v is bool b && b;
        }
        catch
        {
            return false;
        }
    }

    private static string? ReadString(object? vm, string prop)
    {
        try
        {
            return vm?.GetType().GetProperty(prop, BindingFlags.Instance | BindingFlags.Public)?.GetValue(vm) as string;
        }
        catch
        {
            return null;
        }
    }

    private static int FirstNumber(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return 0;
        }
        var m = RewardWatcher.NumberRegex().Match(text!);
        return m.Success && int.TryParse(m.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;
    }
}
