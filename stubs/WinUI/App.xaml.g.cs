// Stand-in for what WinUI's XAML compiler generates from WinUI/App.xaml
// (App.g.i.cs): InitializeComponent, which loads the markup once. That markup declares only the
// root MauiWinUIApplication element, so loading it sets nothing.
namespace KidsSafeDesktop.WinUI;

public partial class App
{
    private bool _contentLoaded;

    public void InitializeComponent()
    {
        if (_contentLoaded)
        {
            return;
        }
        _contentLoaded = true;
        global::Microsoft.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///WinUI/App.xaml"));
    }
}
