#nullable enable

using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Hosting;

using KidsSafeDesktop.Pages;
using KidsSafeDesktop.Platforms.Windows;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
        // Returning users go straight to the splash screen; first run wraps the consent page in a
        // NavigationPage so it can push further pages.
        MainPage = PrivacyConsent.HasAgreed
            ? new SplashPage()
            : new NavigationPage(new PrivacyConsentPage());
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var w = base.CreateWindow(activationState);
        // Eye care is attached before the window is returned, so it is in place before the window
        // is shown.
        Helpers.EyeCare.Attach(w);
        return w;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnResume()
    {
        base.OnResume();
        // Screen time restarts on resume and stops on sleep, so time spent in the background is
        // not counted.
        Helpers.EyeCare.Refresh();
        ServiceProvider.Get<IScreenTimeService>().Start();
    }

    protected override void OnSleep()
    {
        base.OnSleep();
        ServiceProvider.Get<IScreenTimeService>().Stop();
    }
}
