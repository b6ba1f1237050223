using System;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.Extensions.DependencyInjection;

using KidsSafeDesktop.Platforms.Windows;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.Helpers;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder(useDefaults: true);
        builder.UseMauiApp<App>().ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

        // Every service is a singleton, so App and all pages share one instance of each for the
        // whole process.
        builder.Services.AddSingleton<ISettingsService, SettingsService>();
        builder.Services.AddSingleton<IScreenTimeService, ScreenTimeService>();
        builder.Services.AddSingleton<ILeaderboardService, LeaderboardService>();
        builder.Services.AddSingleton<IWeatherService, WeatherService>();
        builder.Services.AddSingleton<IServerSyncService, ServerSyncService>();
        builder.Services.AddSingleton<ILiveSyncService, LiveSyncService>();
        builder.Services.AddSingleton<IContentService, ContentService>();
        builder.Services.AddSingleton<IStoryService, StoryService>();
        builder.Services.AddSingleton<ITextbookService, TextbookService>();
        builder.Services.AddSingleton<IAccountService, AccountService>();
        builder.Services.AddSingleton<IEyeCareService, EyeCareService>();

        // Windows-specific implementations back the app catalog, launcher, kiosk and audio
        // services.
        builder.Services.AddSingleton<IAppCatalogService, WindowsAppCatalogService>();
        builder.Services.AddSingleton<IAppLauncherService, WindowsAppLauncherService>();
        builder.Services.AddSingleton<IKioskService, WindowsKioskService>();
        builder.Services.AddSingleton<ISoundService, WindowsSoundService>();
        builder.Services.AddSingleton<IAudioPlayerService, WindowsAudioPlayerService>();
        builder.Services.AddSingleton<IXimalayaService, XimalayaService>();

        var app = builder.Build();
        // Registered after Build so the log covers crashes from anywhere in the app, not only
        // startup.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            // The handler swallows its own failures so a broken log write cannot raise a second
            // exception while the process is already going down; a null exception object is logged
            // as "(null)".
            try { DiagLog.Append("crash.log", e.ExceptionObject?.ToString() ?? "(null)"); } catch { }
        };
        return app;
    }
}
