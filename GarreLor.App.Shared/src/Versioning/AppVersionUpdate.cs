namespace GarreLor.App.Shared.Versioning;

/// <summary>
/// Version comparisons behind the update notice. Versions are semver strings that may carry a
/// "+build" or "-prerelease" suffix ("2.3.1+45"); only the numeric core is compared. A value that
/// is missing or does not parse never asks for an update.
/// </summary>
public static class AppVersionUpdate
{
    /// <summary>Web: the published release marker is newer than the running build.</summary>
    public static bool WebRefreshNeeded(string? running, string? publishedRelease) =>
        IsNewer(publishedRelease, running);

    /// <summary>Mobile: the store's released version for this platform is newer than the running build.</summary>
    public static bool MobileUpdateNeeded(string? running, string? latestReleased) =>
        IsNewer(latestReleased, running);

    private static bool IsNewer(string? candidate, string? running) =>
        TryParse(candidate) is { } c && TryParse(running) is { } r && c > r;

    private static Version? TryParse(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        var core = value.Trim().Split('+', '-')[0];
        // System.Version needs at least two parts: "2" reads as "2.0".
        if (!core.Contains('.'))
        {
            core += ".0";
        }

        return Version.TryParse(core, out var version) ? version : null;
    }
}
