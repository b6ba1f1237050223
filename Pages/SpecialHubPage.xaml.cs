using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

public partial class SpecialHubPage : ContentPage
{
    public SpecialHubPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);

        BindableLayout.SetItemsSource(VisionList, SpecialTrainingData.Vision);
        BindableLayout.SetItemsSource(HearingList, SpecialTrainingData.Hearing);
        BindableLayout.SetItemsSource(SocialList, SpecialTrainingData.Social);
    }

    private async void OnModuleTapped(object sender, EventArgs e)
    {
        // Cards come from the ModuleCard template, so the tapped view's BindingContext is the
        // module. Any other sender is ignored.
        if ((sender as View)?.BindingContext is not SpecialModule m) return;
        ServiceProvider.Get<ISoundService>().PlayClick();
        try
        {
            // The page is built inside the push, so a failing constructor reaches the catch and
            // shows an alert.
            await NavFx.PushAfterPressAsync(Navigation, sender as View, () => PageFor(m), 60, 90);
        }
        catch (Exception ex)
        {
            await DisplayAlert("打不开", $"这个训练暂时无法打开：{ex.Message}", "好的");
        }
    }

    /// <summary>
    /// Routing keys on the exact Title text of each module, so renaming a module breaks its link. A
    /// title with no case here opens another hub page instead of a game.
    /// </summary>
    private static Page PageFor(SpecialModule m) => m.Title switch
    {
        "声音寻宝" => new SoundTreasureGamePage(),
        "听音复述" => new SoundSequenceGamePage(),
        "听声辨物" => new SoundOddOneGamePage(),
        "节奏光影" => new RhythmLightGamePage(),
        "手语图卡" => new SignCardGamePage(),
        "表情配对" => new EmotionMatchGamePage(),
        _ => new SpecialHubPage(),
    };

    private void OnBack(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

    private async void OnParentGuide(object sender, EventArgs e)
    {
        await NavFx.PushAfterPressAsync(Navigation, sender as View, () => new SpecialParentGuidePage(), 60, 90);
    }
}
