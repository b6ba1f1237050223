// Stand-in for MAUI Essentials' Connectivity on Windows. The program's servers (parent server,
// weather and story-model replacements) answer on this machine, so the network counts as up:
// WeatherService only asks when NetworkAccess is Internet.
namespace KidsSafeDesktop.Stubs;

internal sealed class ConnectivityStandIn : IConnectivity
{
    public NetworkAccess NetworkAccess => NetworkAccess.Internet;

    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];

    // The stand-in network never changes.
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
}
