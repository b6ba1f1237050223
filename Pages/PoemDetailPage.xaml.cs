using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

public partial class PoemDetailPage : ContentPage
{
    readonly List<Poem> _list;
    int _index;
    Poem _poem;
    bool _speaking;

    public PoemDetailPage(List<Poem> list, int index)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        // An empty list falls back to PoemData.All, so _list[_index] below has at least one poem
        // when PoemData.All is non-empty.
        _list = list.Count > 0 ? list : PoemData.All;
        // Clamp keeps the start index inside the list, so an out-of-range index from the caller
        // shows the nearest poem. This relies on the fallback above never being empty.
        _index = Math.Clamp(index, 0, _list.Count - 1);
        _poem = _list[_index];
        Render();
    }

    void Render()
    {
        _poem = _list[_index];
        BindingContext = _poem;
        BindableLayout.SetItemsSource(LinesLayout, _poem.Lines);
        BindableLayout.SetItemsSource(NotesLayout, _poem.Notes);
        ProgressLabel.Text = $"{_index + 1} / {_list.Count}";
        PrevBtn.IsEnabled = _index > 0;
        NextBtn.IsEnabled = _index < _list.Count - 1;
        PrevBtn.Opacity = PrevBtn.IsEnabled ? 1 : 0.4;
        NextBtn.Opacity = NextBtn.IsEnabled ? 1 : 0.4;
        // Scrolls back to the top so each new poem starts at its title, not at the old scroll
        // offset.
        ContentScroll.ScrollToAsync(0, 0, false);
    }

    void OnPrev(object? sender, EventArgs e) { if (_index <= 0) return; _index--; Render(); }
    void OnNext(object? sender, EventArgs e) { if (_index >= _list.Count - 1) return; _index++; Render(); }

    async void OnSpeak(object? sender, EventArgs e)
    {
        // The flag stops a second tap from starting speech while the first is still awaited.
        if (_speaking) return;
        _speaking = true;
        SpeakBtn.IsEnabled = false;
        var original = SpeakBtn.Text;
        SpeakBtn.Text = "🔊 正在朗读…";
        try { await Tts.SpeakAsync(_poem.SpeakText); }
        catch { }
        finally
        {
            _speaking = false;
            SpeakBtn.Text = original;
            SpeakBtn.IsEnabled = true;
        }
    }

    async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();
}
