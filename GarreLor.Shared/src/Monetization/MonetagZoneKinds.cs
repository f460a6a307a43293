namespace GarreLor.Shared.Monetization;

/// <summary>
/// How a Monetag zone's embed is delivered: <c>Script</c> or <c>DirectLink</c>.
/// </summary>
public static class MonetagZoneKinds
{
    public const string Script = "Script";
    public const string DirectLink = "DirectLink";

    /// <summary>
    /// IsKnown checks only this list, so a new kind must be added here as well as a constant.
    /// </summary>
    public static readonly IReadOnlyList<string> All = [Script, DirectLink];

    /// <summary>
    /// Null or whitespace is unknown; case is ignored, so "script" is known.
    /// </summary>
    public static bool IsKnown(string kind) =>
        !string.IsNullOrWhiteSpace(kind) && All.Any(k => string.Equals(k, kind, StringComparison.OrdinalIgnoreCase));
}
