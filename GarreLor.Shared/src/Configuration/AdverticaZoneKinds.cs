using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLor.Shared.Configuration;

/// <summary>
/// The Advertica <b>zone type</b> vocabulary — what the
/// publisher console creates a zone <em>as</em>. Distinct from
/// <see cref="AdverticaAdFormats"/>, which is what that zone <em>serves</em> at
/// render time.
/// </summary>
public static class AdverticaZoneKinds
{
    /// <summary>
    /// DirectLink is spelled the same as the ad format of that name but belongs to a separate
    /// vocabulary, so a value must be checked against the right one.
    /// </summary>
    public const string Script = "Script";
    public const string DirectLink = "DirectLink";

    /// <summary>Case-insensitive membership test for a zone type the console offers.</summary>
    public static bool IsKnown(string? kind)
        => !string.IsNullOrWhiteSpace(kind) && All.Any(k => string.Equals(k, kind, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Every zone type the console can create, in the order it lists them.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
        [
            Script,
            DirectLink
        ];
}
