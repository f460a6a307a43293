namespace GarreLor.Shared.Configuration;

/// <summary>The canonical <c>AdSlot.Platform</c> values (the bids-gate key).</summary>
/// <remarks>
/// One vocabulary, one resolver — so the publisher-create path (which writes the capability flags)
/// and the import path (which resolves a tag policy's platform string before it lands in
/// <c>AdTagIds.TargetPlatform</c>) accept exactly the same words.
/// </remarks>
public static class AdMobPlatforms
{
    public const string Android = "Android";
    public const string Ios = "iOS";

    /// <summary>The recognized platforms, Android first (the AdMob default).</summary>
    public static readonly IReadOnlyList<string> All = [Android, Ios];

    /// <summary>
    /// Resolves a free-text platform (<c>Android</c>, <c>iOS</c>, <c>ios</c>, …) to its canonical form,
    /// or <c>null</c> when it is not one of ours.
    /// </summary>
    /// <remarks>
    /// Deliberately not "device/OS → platform" inference: it only normalizes what the caller
    /// <em>declared</em>, which is a tag policy's own <c>PlatformPolicy</c> value.
    /// </remarks>
    public static string? Resolve(string? raw)
    {
        // Null, empty and whitespace-only input all resolve to null rather than throwing.
        var value = (raw ?? string.Empty).Trim();
        if (value.Length == 0)
            return null;
        // The match ignores case but returns the canonical spelling. For example, "ios" gives
        // "iOS", so callers can compare ordinally afterwards.
        foreach (var platform in All)
            if (string.Equals(platform, value, StringComparison.OrdinalIgnoreCase))
                return platform;
        return null;
    }
}
