using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Pages;

/// <summary>特殊儿童家长心理科普页 —— 接住家长的情绪，顺便给出可执行的做法</summary>
public partial class SpecialParentGuidePage : ContentPage
{
    /// <summary>
    /// Indexed by tab number 0–3 in Select; order must match the Do, Avoid, Phrase, Warn tabs, and
    /// each string must parse with Color.FromArgb.
    /// </summary>
    private static readonly string[] TabAccents = { "#2E7D32", "#C62828", "#5E35B1", "#E65100" };

    public SpecialParentGuidePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);

        BindableLayout.SetItemsSource(RulesHost, ParentMentalHealthData.GroundRules);
        BindableLayout.SetItemsSource(DoHost, ParentMentalHealthData.DoTips);
        BindableLayout.SetItemsSource(AvoidHost, ParentMentalHealthData.AvoidTips);
        BindableLayout.SetItemsSource(PhraseHost, ParentMentalHealthData.Phrases);
        // Warnings split into two hosts by Urgent; ToList snapshots the filter once, so later
        // changes to Warnings are not reflected.
        BindableLayout.SetItemsSource(UrgentHost, ParentMentalHealthData.Warnings.Where(w => w.Urgent).ToList());
        BindableLayout.SetItemsSource(NormalHost, ParentMentalHealthData.Warnings.Where(w => !w.Urgent).ToList());
        BindableLayout.SetItemsSource(HotlineHost, ParentMentalHealthData.Hotlines);

        // The XAML hides every pane but PaneDo; this call also applies the tab highlight, which
        // the XAML leaves unset.
        Select(0);
    }

    private void OnTabDo(object sender, EventArgs e) => Select(0);
    private void OnTabAvoid(object sender, EventArgs e) => Select(1);
    private void OnTabPhrase(object sender, EventArgs e) => Select(2);
    private void OnTabWarn(object sender, EventArgs e) => Select(3);

    private void Select(int index)
    {
        try
        {
            PaneDo.IsVisible = index == 0;
            PaneAvoid.IsVisible = index == 1;
            PanePhrase.IsVisible = index == 2;
            PaneWarn.IsVisible = index == 3;

            // 高亮当前的段
            StyleTab(TabDo, TabDoText, index == 0, TabAccents[0]);
            StyleTab(TabAvoid, TabAvoidText, index == 1, TabAccents[1]);
            StyleTab(TabPhrase, TabPhraseText, index == 2, TabAccents[2]);
            StyleTab(TabWarn, TabWarnText, index == 3, TabAccents[3]);

            // Not awaited, so a failed scroll never reaches the catch below; new tab content
            // always opens from the top.
            Body.ScrollToAsync(0, 0, false);
        }
        catch (Exception)
        {
            // 布局忙时显示跑不掉，不把页面弄崩
        }
    }

    private static void StyleTab(Border tab, Label text, bool selected, string accent)
    {
        // Selected tab is filled with its accent and its label turns white; unselected tabs go
        // white with grey text.
        tab.BackgroundColor = selected ? Color.FromArgb(accent) : Colors.White;
        text.TextColor = selected ? Colors.White : Color.FromArgb("#616161");
    }

    private async void OnBack(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
