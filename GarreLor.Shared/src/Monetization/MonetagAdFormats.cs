namespace GarreLor.Shared.Monetization;

/// <summary>
/// The fixed Monetag format palette.
/// </summary>
public static class MonetagAdFormats
{
    /// <summary>
    /// Values are stored as these exact strings; IsKnown matches them case-insensitively.
    /// </summary>
    public const string OnClick = "OnClick";
    public const string InPagePush = "InPagePush";
    public const string Vignette = "Vignette";
    public const string PushNotifications = "PushNotifications";
    public const string DirectLink = "DirectLink";
    public const string MultiTag = "MultiTag";

    /// <summary>Palette order.</summary>
    public static readonly IReadOnlyList<string> All =
        [OnClick, InPagePush, Vignette, PushNotifications, DirectLink, MultiTag];

    /// <summary>
    /// Formats a MultiTag aggregates — every script-based on-page format;
    /// DirectLink is left out.
    /// </summary>
    public static readonly IReadOnlyList<string> MultiTagComponents =
        [OnClick, InPagePush, Vignette, PushNotifications];

    /// <summary>
    /// Formats treated as an AdSense publisher-policy risk.
    /// </summary>
    public static readonly IReadOnlyList<string> AdSensePolicyRiskFormats =
        [OnClick, Vignette];

    /// <summary>
    /// Null, empty or whitespace input is unknown; matching ignores case, so "onclick" is known.
    /// </summary>
    public static bool IsKnown(string format) =>
        !string.IsNullOrWhiteSpace(format) && All.Any(f => string.Equals(f, format, StringComparison.OrdinalIgnoreCase));
}
