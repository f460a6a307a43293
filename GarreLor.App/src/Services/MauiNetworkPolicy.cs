using Microsoft.Maui.Networking;
using GarreLor.App.Shared.Services.Offline;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI implementation of the unmetered-network gate for background sync, backed by
/// <see cref="IConnectivity"/>. Reads the current connection profiles per call — no
/// caching — so the answer always describes the link in effect.
/// <para>
/// Policy: a wired or WiFi connection ranks above cellular (Ethernet is never damned by a
/// stray <c>Cellular</c> secondary profile); cellular profiles without an unmetered
/// counterpart return <c>false</c>.
/// </para>
/// </summary>
public sealed class MauiNetworkPolicy : INetworkPolicy
{
    private readonly IConnectivity _connectivity;

    public MauiNetworkPolicy(IConnectivity connectivity)
    {
        _connectivity = connectivity;
    }

    /// <inheritdoc />
    public bool IsOnUnmeteredNetwork
    {
        get
        {
            var anyMetered = false;
            var anyUnmetered = false;

            // Profiles other than WiFi, Ethernet and Cellular, e.g. Bluetooth, count as neither
            // metered nor unmetered.
            foreach (var profile in _connectivity.ConnectionProfiles)
            {
                switch (profile)
                {
                    case ConnectionProfile.WiFi or ConnectionProfile.Ethernet:
                        anyUnmetered = true;
                        break;
                    case ConnectionProfile.Cellular:
                        anyMetered = true;
                        break;
                }
            }

            // A wired or WiFi link is unmetered regardless of secondary cellular — a laptop
            // tethered over USB with both Ethernet and Cellular reported isn't "metered",
            // it's Ethernet. Metered cellular only counts when no unmetered link is also up.
            if (anyUnmetered)
            {
                // Example: {Ethernet, Cellular} returns true; {Cellular} alone returns false; {}
                // returns true.
                return true;
            }
            if (anyMetered)
            {
                return false;
            }

            // Unknown — VPN, Bluetooth tether, or a platform that didn't report a profile.
            // Default to true so platforms without a meaningful ConnectionProfile
            // are not denied.
            return true;
        }
    }
}
