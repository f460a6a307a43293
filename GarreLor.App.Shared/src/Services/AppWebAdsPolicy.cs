using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Resolves whether the in-app WebView ad surface should load ads on the
/// current host platform, by combining the current host-platform
/// classification with the server-driven <see cref="RuntimeFlagsSnapshotDto"/>.
/// The resolution stays pure at the static helpers layer so it can be unit
/// tested without a MAUI host.
/// </summary>
public sealed class AppWebAdsPolicy : IAppWebAdsPolicy
{
    private readonly IRuntimeFlagsSnapshotProvider _flags;

    public AppWebAdsPolicy(IRuntimeFlagsSnapshotProvider flags)
    {
        _flags = flags;
    }

    /// <inheritdoc />
    public bool InAppWebAdsEnabled => ResolveForPlatform(_flags.Current, Current);

    public static AppHostPlatform Current
    {
        get
        {
            return Resolve(OperatingSystem.IsWindows(),
                OperatingSystem.IsMacCatalyst(),
                OperatingSystem.IsIOS(),
                OperatingSystem.IsAndroid());
        }
    }

    /// <summary>
    /// Checks run in fixed order and the first true flag wins, so Mac Catalyst, which may also
    /// report iOS, resolves to Mac only because it is tested before iOS.
    /// </summary>
    public static AppHostPlatform Resolve(bool isWindows, bool isMacCatalyst, bool isIOS, bool isAndroid)
    {
        if (isWindows)
        {
            return AppHostPlatform.Windows;
        }

        if (isMacCatalyst)
        {
            return AppHostPlatform.Mac;
        }

        if (isIOS)
        {
            return AppHostPlatform.Ios;
        }

        if (isAndroid)
        {
            return AppHostPlatform.Android;
        }

        return AppHostPlatform.Other;
    }

    public static bool ResolveForPlatform(
        RuntimeFlagsSnapshotDto? snapshot,
        AppHostPlatform platform)
    {
        // With no snapshot yet, ads stay off.
        if (snapshot is null)
        {
            return false;
        }

        // Platform Other and any unlisted value always give false.
        return platform switch
        {
            AppHostPlatform.Windows => snapshot.AppWebAdsWindows,
            AppHostPlatform.Mac => snapshot.AppWebAdsMac,
            AppHostPlatform.Android => snapshot.AppWebAdsAndroid,
            AppHostPlatform.Ios => snapshot.AppWebAdsIos,
            _ => false,
        };
    }
}
