// Stand-in for MAUI's Microsoft.Maui.MauiWinUIApplication (the Windows build's WinUI Application
// that hosts a MAUI app). On launch it does the platform's part: the UI-thread dispatcher, the
// Essentials implementations, CreateMauiApp(), IPlatformApplication.Current, the application and
// its handler, the window from CreateWindow with its handler over a WinUI Window, and the window's
// life-cycle calls; Exit (Application.Quit) closes the window and ends the UI thread.
using KidsSafeDesktop.Stubs;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Platform;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;

namespace Microsoft.Maui;

public abstract class MauiWinUIApplication : Microsoft.UI.Xaml.Application, IPlatformApplication
{
    // The window before the kiosk puts it full screen.
    private static readonly Size WindowedSize = new(1280, 800);

    private readonly List<HostDialog> _dialogs = new();
    private IServiceScope? _windowScope;
    private bool _layoutPending;
    private bool _closed;

    protected MauiWinUIApplication()
    {
        Queue = DispatcherQueue.GetForCurrentThread()
            ?? throw new InvalidOperationException("The WinUI application is created on its UI thread.");
        DispatcherProvider.SetCurrent(new HostDispatcherProvider(Queue));
        EssentialsStandIns.Install();
        Ticker = new HostTicker(Queue);
    }

    protected abstract MauiApp CreateMauiApp();

    public IServiceProvider Services { get; protected set; } = null!;

    public IApplication Application { get; protected set; } = null!;

    internal DispatcherQueue Queue { get; }

    internal HostTicker Ticker { get; }

    internal Microsoft.UI.Xaml.Window? PlatformWindow { get; private set; }

    internal Microsoft.Maui.Controls.Window? Window { get; private set; }

    /// <summary>Where the host prints what the platform shows outside the page (web page titles).</summary>
    internal TextWriter Out { get; set; } = Console.Out;

    /// <summary>Raised on the UI thread when a dialog opens.</summary>
    internal event Action<HostDialog>? DialogOpened;

    internal HostDialog? PendingDialog
    {
        get
        {
            lock (_dialogs)
            {
                return _dialogs.FirstOrDefault(d => !d.IsAnswered);
            }
        }
    }

    /// <summary>
    /// Outside full screen this is always 1280 by 800 in this stub, not read from the WinUI window.
    /// In full screen it is the main display in device-independent units, so 2560 by 1600 pixels at
    /// density 2 gives 1280 by 800.
    /// </summary>
    internal Size WindowSize
    {
        get
        {
            if (PlatformWindow?.AppWindow.Presenter.Kind == AppWindowPresenterKind.FullScreen)
            {
                var display = DeviceDisplay.Current.MainDisplayInfo;
                return new Size(display.Width / display.Density, display.Height / display.Density);
            }
            return WindowedSize;
        }
    }

    protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
    {
        IPlatformApplication.Current = this;
        var mauiApp = CreateMauiApp();
        Services = mauiApp.Services;
        var handlers = new HostHandlersFactory(Services.GetRequiredService<IMauiHandlersFactory>());

        var appServices = new HostServices(Services);
        appServices.Add<IMauiHandlersFactory>(handlers);
        appServices.Add<MauiWinUIApplication>(this);
        appServices.Add<Microsoft.UI.Xaml.Application>(this);
        var appContext = new MauiContext(appServices);

        Application = Services.GetRequiredService<IApplication>();
        this.SetApplicationHandler(Application, appContext);

        // The window's own scope, as MAUI's window scope on Windows.
        _windowScope = Services.CreateScope();
        // A plain WinUI Window takes the place of the MauiWinUIWindow that MAUI creates.
        PlatformWindow = new Microsoft.UI.Xaml.Window();
        var windowServices = new HostServices(_windowScope.ServiceProvider);
        windowServices.Add<IMauiHandlersFactory>(handlers);
        windowServices.Add<MauiWinUIApplication>(this);
        windowServices.Add<Microsoft.UI.Xaml.Window>(PlatformWindow);
        windowServices.Add<IAnimationManager>(new AnimationManager(Ticker));
        AddDialogServices(windowServices);
        var windowContext = new MauiContext(windowServices);

        var window = Application.CreateWindow(new ActivationState(windowContext));
        Window = window as Microsoft.Maui.Controls.Window;
        PlatformWindow.SetWindowHandler(window, windowContext);
        PlatformWindow.AppWindow.Changed += (_, _) => UpdateFrame();
        UpdateFrame();

        window.Created();
        PlatformWindow.Activate();
        window.Activated();
        window.Resumed();
    }

    internal override void OnExiting() => CloseWindow();

    /// <summary>The window closes: deactivated, stopped, destroyed; open dialogs are dismissed.</summary>
    internal void CloseWindow()
    {
        if (_closed)
        {
            return;
        }
        _closed = true;
        foreach (var dialog in _dialogs.ToArray())
        {
            dialog.Dismiss();
        }
        if (Window is IWindow window)
        {
            if (Window.IsActivated)
            {
                window.Deactivated();
            }
            window.Stopped();
            window.Destroying();
        }
        PlatformWindow?.Close();
        _windowScope?.Dispose();
        _windowScope = null;
    }

    /// <summary>The page the window shows: the top modal page, else the window's page, inside any container.</summary>
    internal Page? ShownPage
    {
        get
        {
            var window = Window;
            if (window == null)
            {
                return null;
            }
            var page = window.Navigation.ModalStack.LastOrDefault() ?? window.Page;
            while (true)
            {
                var inner = page switch
                {
                    NavigationPage nav => nav.CurrentPage,
                    FlyoutPage flyout => flyout.Detail,
                    TabbedPage tabs => tabs.CurrentPage,
                    Shell shell => shell.CurrentPage,
                    _ => null,
                };
                if (inner == null || inner == page)
                {
                    return page;
                }
                page = inner;
            }
        }
    }

    /// <summary>A measure was invalidated: lay the shown page out on the UI thread soon.</summary>
    internal void RequestLayout()
    {
        if (_layoutPending || _closed)
        {
            return;
        }
        _layoutPending = true;
        Queue.TryEnqueue(LayoutNow);
    }

    /// <summary>
    /// The stub measures and arranges the shown page to the whole window by hand, where on WinUI
    /// the XAML layout pass drives this.
    /// </summary>
    internal void LayoutNow()
    {
        _layoutPending = false;
        if (ShownPage is not IView page || page.Handler == null)
        {
            return;
        }
        var size = WindowSize;
        page.Measure(size.Width, size.Height);
        page.Arrange(new Rect(0, 0, size.Width, size.Height));
    }

    private void UpdateFrame()
    {
        var size = WindowSize;
        ((IWindow?)Window)?.FrameChanged(new Rect(0, 0, size.Width, size.Height));
        RequestLayout();
    }

    /// <summary>
    /// The stub draws no dialogs, where MAUI on Windows shows a ContentDialog. Each dialog waits in
    /// the list until it is answered or dismissed, and a dialog raised after the window has closed
    /// is dismissed at once.
    /// </summary>
    internal Task<string?> ShowDialog(HostDialog dialog)
    {
        lock (_dialogs)
        {
            _dialogs.RemoveAll(d => d.IsAnswered);
            _dialogs.Add(dialog);
        }
        if (_closed)
        {
            dialog.Dismiss();
        }
        else
        {
            DialogOpened?.Invoke(dialog);
        }
        return dialog.Result;
    }

    private void AddDialogServices(HostServices services)
    {
        services.AddKeyed<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert",
            async (page, a) =>
            {
                var answer = await ShowDialog(new HostDialog(HostDialogKind.Alert, a.Title, a.Message, a.Accept, a.Cancel));
                return a.Accept != null && answer == a.Accept;
            });
        services.AddKeyed<Func<Page, ActionSheetArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayActionSheet",
            async (page, a) => (await ShowDialog(new HostDialog(HostDialogKind.ActionSheet, a.Title, null, null, a.Cancel,
                a.Destruction, a.Buttons?.ToList())))!);
        services.AddKeyed<Func<Page, PromptArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayPrompt",
            async (page, a) => (await ShowDialog(new HostDialog(HostDialogKind.Prompt, a.Title, a.Message, a.Accept, a.Cancel,
                placeholder: a.Placeholder, initialValue: a.InitialValue, maxLength: a.MaxLength)))!);
    }
}
