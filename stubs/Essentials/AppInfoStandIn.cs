// Stand-in for MAUI Essentials' AppInfo on Windows (an unpackaged app): name, package name and
// version come from this program's assembly.
using System.Globalization;
using System.Reflection;

namespace KidsSafeDesktop.Stubs;

internal sealed class AppInfoStandIn : IAppInfo
{
    private static readonly Assembly ProgramAssembly = typeof(AppInfoStandIn).Assembly;

    public string PackageName => ProgramAssembly.GetName().Name!;

    public string Name =>
        ProgramAssembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product
        ?? ProgramAssembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title
        ?? PackageName;

    public Version Version => ProgramAssembly.GetName().Version ?? new Version(1, 0);

    /// <summary>The informational version without its "+commit" suffix, else the assembly version.</summary>
    public string VersionString =>
        ProgramAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
        ?? Version.ToString(3);

    public string BuildString => Version.Build.ToString(CultureInfo.InvariantCulture);

    public AppTheme RequestedTheme => AppTheme.Light;

    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;

    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    public void ShowSettingsUI() => Console.WriteLine("[AppInfo] show settings");
}
