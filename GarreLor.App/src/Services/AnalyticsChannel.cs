namespace GarreLor.App.Services;

/// <summary>
/// The channel discriminators analytics sessions are recorded under (the management Channels screen labels them).
/// </summary>
internal static class AnalyticsChannel
{
    private static readonly string[] Known =
        ["Web", "GooglePlay", "iOS", "iPadOS", "MacCatalyst", "Windows", "Amazon", "Samsung", "Uptodown"];

    /// <summary>The channel a distribution identity is recorded under, ignoring case and surrounding blanks; null when it maps to none.</summary>
    public static string? Normalize(string? distributionIdentity)
    {
        var identity = distributionIdentity?.Trim();
        return Known.FirstOrDefault(channel => string.Equals(channel, identity, StringComparison.OrdinalIgnoreCase));
    }
}
