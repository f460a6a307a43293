namespace GarreLor.Shared.Configuration;

/// <summary>
/// The Advertica <b>ad-format</b> vocabulary (not the zone <em>type</em> — see
/// <see cref="AdverticaZoneKinds"/> for that).
/// </summary>
public static class AdverticaAdFormats
{
    public const string PopUnder = "PopUnder";
    public const string Redirect = "Redirect";
    public const string Push = "Push";
    public const string DirectLink = "DirectLink";

    /// <summary>
    /// Case-insensitive membership test for an Advertica ad format. Import and
    /// readiness validation use this instead of recompiling hardcoded
    /// <c>is</c> membership lists inline.
    /// </summary>
    public static bool IsKnown(string? format)
        => !string.IsNullOrWhiteSpace(format) && All.Contains(format);

    /// <summary>
    /// Formats that match AdSense "misrepresentation" policy per
    /// <c>docs/ADVERTICA_ZONE_TYPES.md</c>. The player slot may still be wired to
    /// popunder for RPM parity, but manual-import validation must reject it.
    /// </summary>
    public static readonly IReadOnlySet<string> AdSensePolicyRiskFormats =
        new HashSet<string>(["PopUnder", "Redirect"], StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Case-insensitive, so IsKnown("popunder") is true. The fields are initialized in declaration
    /// order, and IsKnown reads All only when called, after initialization.
    /// </summary>
    public static readonly IReadOnlySet<string> All =
        new HashSet<string>(
            [PopUnder, Redirect, Push, DirectLink],
            StringComparer.OrdinalIgnoreCase);
}
