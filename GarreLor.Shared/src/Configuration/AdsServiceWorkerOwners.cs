using System.Collections.Generic;
using System.Linq;

namespace GarreLor.Shared.Configuration;

/// <summary>
/// The service-worker / top-frame direct-link <b>owner</b> seam.
/// </summary>
public static class AdsServiceWorkerOwners
{
    public const string None = "None";
    public const string Monetag = "Monetag";
    public const string Advertica = "Advertica";

    /// <summary>Every owner the shell branches on. One place to add a new one.</summary>
    public static readonly IReadOnlySet<string> All =
        new HashSet<string>(
            [None, Monetag, Advertica],
            StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// "None" is itself a known owner, so IsKnown("none") is true. Only null, blank or unlisted
    /// values fail.
    /// </summary>
    public static bool IsKnown(string? owner) =>
        !string.IsNullOrWhiteSpace(owner) && All.Contains(owner);

    /// <summary>The canonical spelling both shells compare against ordinally, or <c>null</c> when the owner is not known.</summary>
    public static string? Resolve(string? owner) =>
        All.FirstOrDefault(o => string.Equals(o, owner, StringComparison.OrdinalIgnoreCase));
}
