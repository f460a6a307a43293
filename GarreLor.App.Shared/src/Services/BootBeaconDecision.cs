namespace GarreLor.App.Shared.Services;

/// <summary>
/// Release-stamp decision for the boot beacon.
/// </summary>
/// <remarks>
/// The release is normalized (<see cref="NormalizeRelease"/>) and compared with the release stamp
/// of the last emitted beacon; the beacon is emitted when there is no stamp yet or the release
/// has changed. <see cref="StampFor"/> yields the stamp to persist and
/// <see cref="BuildMessage"/> the beacon text.
/// </remarks>
public static class BootBeaconDecision
{
    /// <summary>
    /// Stamp value used when no release version is available. Deliberately not an
    /// empty stamp, so a boot without a version still counts as a distinct release.
    /// </summary>
    public const string UnknownRelease = "unknown";

    /// <summary>
    /// Normalizes the release for the stamp comparison: whitespace is trimmed, an empty
    /// or whitespace-only release becomes <see cref="UnknownRelease"/>.
    /// </summary>
    public static string NormalizeRelease(string? release)
    {
        return string.IsNullOrWhiteSpace(release) ? UnknownRelease : release.Trim();
    }

    /// <summary>
    /// <see langword="true"/> if the boot beacon is to be emitted: there is no release stamp yet,
    /// or <paramref name="currentRelease"/> (normalized) differs, case-sensitively, from the
    /// last beaconed release.
    /// </summary>
    public static bool ShouldEmit(string? currentRelease, string? lastBeaconedRelease)
    {
        // A blank stamp is treated as absent, so the first boot always emits.
        if (string.IsNullOrWhiteSpace(lastBeaconedRelease))
            return true; // no stamp yet — no beacon sent so far

        // Ordinal comparison: "1.2.0" and "1.2.0 " match after trimming, but "V1.2" and "v1.2"
        // count as different releases.
        return !string.Equals(NormalizeRelease(currentRelease), lastBeaconedRelease.Trim(), StringComparison.Ordinal);
    }

    /// <summary>
    /// Normalized release to persist as the release stamp.
    /// </summary>
    public static string StampFor(string? currentRelease)
    {
        // Must use the same normalization as ShouldEmit, or the stored stamp would never match and
        // the beacon would fire on every boot.
        return NormalizeRelease(currentRelease);        
    }

    /// <summary>
    /// Startup beacon message with the normalized release and the environment.
    /// </summary>
    public static string BuildMessage(string? release, string environment)
    {
        return $"Application started: GarreLor.App v{NormalizeRelease(release)} " +
                 $"in environment {environment}";
    }
}
