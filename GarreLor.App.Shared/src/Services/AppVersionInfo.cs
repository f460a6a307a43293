namespace GarreLor.App.Shared.Services;

/// <summary>
/// Snapshot of version metadata for the running app and the major
/// libraries it ships with.
/// </summary>
public sealed record AppVersionInfo(
    string AppVersion,
    string AppBuild,
    string Environment,
    string Platform,
    string RuntimeVersion,
    string OperatingSystem,
    DateTime? BuildTimestamp,
    IReadOnlyList<LibraryVersion> Libraries);

/// <summary>
/// Name + version pair for one of the major dependencies listed in
/// <see cref="AppVersionInfo.Libraries"/>.
/// </summary>
public sealed record LibraryVersion(string Name, string Version);
