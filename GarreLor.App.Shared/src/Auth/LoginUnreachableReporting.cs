using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;

namespace GarreLor.App.Shared.Auth;

/// <summary>How a login failure relates to reachability of the login service.</summary>
public enum LoginUnreachableKind
{
    /// <summary>Not a transient network failure.</summary>
    NotUnreachable = 0,

    /// <summary>A transient network failure while the device reports no network.</summary>
    DeviceOffline = 1,

    /// <summary>A transient network failure while the device has (or may have) network.</summary>
    ServiceUnreachableWhileOnline = 2,
}

/// <summary>
/// Separates an offline login failure from the login service being unreachable
/// while the device is online. Only the latter is reported.
/// </summary>
public static class LoginUnreachableReporting
{
    /// <summary>Fingerprint used to group reports of the service being unreachable while online.</summary>
    public const string OnlineFingerprint = "auth0-unreachable-while-online";

    /// <summary>
    /// Classifies a login exception. Only a device that reports no network counts
    /// as offline; an unknown network state is treated as online.
    /// </summary>
    public static LoginUnreachableKind Classify(Exception exception, bool? deviceHasNetwork)
    {
        // A null exception throws here instead of being classified as NotUnreachable.
        ArgumentNullException.ThrowIfNull(exception);

        if (!TransientNetworkFailure.IsTransientIncludingInner(exception))
        {
            return LoginUnreachableKind.NotUnreachable;
        }

        // Only an explicit false counts as offline; a null network state falls through to the
        // online, reportable kind.
        return deviceHasNetwork == false
            ? LoginUnreachableKind.DeviceOffline
            : LoginUnreachableKind.ServiceUnreachableWhileOnline;
    }

    /// <summary><c>true</c> only for <see cref="LoginUnreachableKind.ServiceUnreachableWhileOnline"/>.</summary>
    public static bool ShouldReportToSentry(LoginUnreachableKind kind) =>
        kind == LoginUnreachableKind.ServiceUnreachableWhileOnline;

    /// <summary>
    /// Reads the platform network signal; <c>null</c> when there is no signal or
    /// reading it fails.
    /// </summary>
    public static bool? ReadDeviceHasNetwork(IPlatformNetworkSignal? signal)
    {
        if (signal is null)
        {
            return null;
        }

        try
        {
            // A signal that throws while being read is treated as unknown, which Classify then
            // treats as online.
            return signal.HasNetwork;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
