using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI implementation of <see cref="IAppVersionService"/>. Reads version
/// strings off <see cref="AppInfo.Current"/> + <see cref="DeviceInfo.Current"/>
/// (both populated by the MAUI runtime) and assembles a snapshot via the
/// shared <see cref="AppVersionInspector"/> helper.
/// </summary>
/// <remarks>
/// <para>
/// <b>Cached.</b> The snapshot is computed once per process and memoised;
/// the surrounding fields (package version, OS, runtime, assemblies) cannot
/// change without an app restart. Returning the same instance keeps the
/// settings page render fast and avoids redundant CLR walks.
/// </para>
/// <para>
/// <b>Channel.</b> Hard-coded to <c>production</c>.
/// </para>
/// </remarks>
public sealed class MauiAppVersionService : IAppVersionService
{
    private readonly ILogger<MauiAppVersionService> _logger;
    private AppVersionInfo? _cached;

    public MauiAppVersionService(ILogger<MauiAppVersionService> logger)
    {
        _logger = logger;
    }

    /// <inheritdoc />
    public AppVersionInfo Get()
    {
        // The cache has no lock, so concurrent first calls may each build a snapshot; the last
        // write wins.
        if (_cached is not null) return _cached;

        string appVersion;
        string appBuild;
        // Each source has its own catch, so a failure in AppInfo does not discard valid DeviceInfo
        // values.
        try
        {
            appVersion = AppInfo.Current.VersionString;
            appBuild = AppInfo.Current.BuildString;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "MauiAppVersionService: AppInfo.Current threw — using placeholders.");
            appVersion = "(unknown)";
            appBuild = "(unknown)";
        }

        string platform;
        string operatingSystem;
        try
        {
            platform = DeviceInfo.Current.Platform.ToString();
            // The platform name plus the version, for example "Android 14".
            operatingSystem = $"{DeviceInfo.Current.Platform} {DeviceInfo.Current.VersionString}";
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "MauiAppVersionService: DeviceInfo.Current threw — using placeholders.");
            platform = "(unknown)";
            // If DeviceInfo fails, the OS string comes from the shared inspector instead of a
            // placeholder.
            operatingSystem = AppVersionInspector.ResolveOperatingSystem();
        }

        // MAUI builds always report the production channel.
        const string channel = "production";

        var snapshot = new AppVersionInfo(
            AppVersion: appVersion,
            AppBuild: appBuild,
            Environment: channel,
            Platform: platform,
            RuntimeVersion: AppVersionInspector.ResolveRuntime(),
            OperatingSystem: operatingSystem,
            BuildTimestamp: null,
            Libraries: AppVersionInspector.EnumerateInterestingLibraries());

        // The cache is set before logging, so later calls skip this work even if logging throws.
        _cached = snapshot;
        _logger.LogInformation(
            "MauiAppVersionService: snapshot captured version={Version} build={Build} platform={Platform} runtime={Runtime} libraries={LibraryCount}.",
            snapshot.AppVersion, snapshot.AppBuild, snapshot.Platform, snapshot.RuntimeVersion, snapshot.Libraries.Count);
        return snapshot;
    }
}
