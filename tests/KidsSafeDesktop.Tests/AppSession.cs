using KidsSafeDesktop.Stubs;

// One program at a time: the host stand-in, MAUI and the Essentials are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KidsSafeDesktop.Tests;

/// <summary>
/// Starts the program the way the README does (WinUI App through the host stand-in, without the
/// console loop), each time in a fresh data folder, and drives it with the renderer's commands.
/// </summary>
public sealed class AppSession : IDisposable
{
    public const string Pin = "1234";

    public HostDriver Driver { get; }
    public string DataDir { get; }

    public AppSession(string? dataDir = null)
    {
        DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "kidssafe-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable("KIDSSAFE_DATA", DataDir);
        Environment.SetEnvironmentVariable("KIDSSAFE_TTS_MS_PER_CHAR", "2");
        // No public weather host from a test: unless a test's server is set, a closed loopback port.
        if (Environment.GetEnvironmentVariable("KIDSSAFE_WEATHER_URL") == null)
            Environment.SetEnvironmentVariable("KIDSSAFE_WEATHER_URL", "http://127.0.0.1:9");
        Driver = new HostDriver(TextWriter.Null);
        Driver.Launch();
    }

    /// <summary>A first run taken through consent and onboarding (PIN 1234, nickname 小星星) to Home.</summary>
    public static AppSession AtHome()
    {
        var s = new AppSession();
        s.Do("同意并继续");
        s.Expect("OnboardingPage");
        s.Onboard(Pin, Pin);
        s.Do("下一步");
        s.Do(s.Find("(entry)") + " = 小星星");
        s.Do("下一步");
        s.Do("开始使用 🎉");
        s.Expect("HomePage");
        return s;
    }

    /// <summary>Types the two PIN entries of onboarding's first step.</summary>
    public void Onboard(string pin, string again)
    {
        var entries = Numbers("(entry)");
        Do($"{entries[0]} = {pin}");
        Do($"{entries[1]} = {again}");
    }

    public string Screen => Driver.Render();

    public string Do(string command) => Driver.Execute(command);

    public T OnUi<T>(Func<T> f) => Driver.OnUi(f);

    public T Get<T>() where T : class => Driver.OnUi(() => ServiceProvider.Get<T>());

    public void Expect(string pageType, double seconds = 5) =>
        Assert.True(Driver.WaitForPage(pageType, TimeSpan.FromSeconds(seconds)), $"expected {pageType}, screen:\n{Screen}");

    /// <summary>Home → the parent gate → the dashboard with the PIN.</summary>
    public void OpenParentDashboard()
    {
        Do("家长");
        Expect("ParentGatePage");
        Do(Find("(entry)") + " = " + Pin);
        if (!Driver.WaitForPage("ParentDashboardPage", TimeSpan.FromSeconds(1))) Do("进入");
        Expect("ParentDashboardPage");
    }

    /// <summary>The number of the first screen line that contains any of the |-separated texts.</summary>
    public string Find(string texts) =>
        Lines().FirstOrDefault(l => texts.Split('|').Any(l.Text.Contains)).Number
        ?? throw new Xunit.Sdk.XunitException($"no line with «{texts}» on screen:\n{Screen}");

    public List<string> Numbers(string text) => Lines().Where(l => l.Text.Contains(text)).Select(l => l.Number!).ToList();

    private IEnumerable<(string? Number, string Text)> Lines() =>
        Screen.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && char.IsDigit(l[0]))
              .Select(l => (l.Split(' ', 2)[0], l.Split(' ', 2).ElementAtOrDefault(1) ?? ""));

    public void Dispose()
    {
        Driver.Dispose();
        try { Directory.Delete(DataDir, true); } catch { }
    }
}
