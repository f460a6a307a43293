namespace GarreLor.App.Shared.Services;

using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs.Ads;

/// <summary>
/// Pure, platform-neutral planning logic for admin-configured Advertica ad zones, whose snippets
/// are authored in the admin console and injected at runtime by the ad host.
///
/// <para>The selection/filter logic is kept in a static class with no Blazor, DI, or platform
/// dependency so it can be unit-tested on its own.</para>
/// </summary>
public static class AdverticaZonePlanner
{
    /// <summary>
    /// Resolves the Advertica zones the host may inject for the current mount. An ad-free surface,
    /// disabled ads, or a disabled master switch short-circuits the whole feature (no rows
    /// consulted); otherwise every enabled Script zone with snippet text is selected and ordered by
    /// sort order then tag for a deterministic sequence, and its snippet is returned trimmed.
    /// A Link zone carries no injectable snippet and is never injected. Returns an empty list when
    /// nothing may show.
    /// </summary>
    public static IReadOnlyList<string> SelectInjectableSnippets(
        IReadOnlyList<AdverticaZoneDto> zones,
        bool isAdFreeSurface,
        bool adsEnabled,
        bool adverticaZonesMasterEnabled)
    {
        // Checked before the null test on zones, so a switched-off feature returns empty even when
        // no rows were loaded at all.
        if (isAdFreeSurface || !adsEnabled || !adverticaZonesMasterEnabled)
        {
            return Array.Empty<string>();
        }

        // A null list is treated like an empty one rather than throwing, so callers can pass an
        // unloaded feed straight through.
        if (zones is null)
        {
            return Array.Empty<string>();
        }

        // Case-insensitive comparisons throughout: tag_name travels through the DB, so a row
        // authored as "HOUSE" must still order with "house".
        return zones
            .Where(IsInjectable)
            .OrderBy(z => z.SortOrder)
            .ThenBy(z => z.TagName, StringComparer.OrdinalIgnoreCase)
            .Select(z => z.Snippet.Trim())
            .ToList();
    }

    /// <summary>
    /// True when at least one enabled Script zone with snippet text exists — i.e. an Advertica
    /// feed would actually produce something.
    /// </summary>
    public static bool IsAnyZoneLive(
        IReadOnlyList<AdverticaZoneDto> zones,
        bool adsEnabled,
        bool adverticaZonesMasterEnabled)
    {
        // Forces the ad-free flag off so the answer reflects only configuration, not the current
        // surface; any non-empty selection counts as live.
        return SelectInjectableSnippets(zones, isAdFreeSurface: false, adsEnabled, adverticaZonesMasterEnabled).Count > 0;
    }

    /// <summary>
    /// Finds format collisions: more than one live (enabled Script with snippet text) row
    /// sharing a format. Format comparison is case-insensitive. Groups are ordered by format;
    /// each group's zones follow their sort order.
    /// </summary>
    public static IReadOnlyList<AdverticaFormatCollision> FindFormatCollisions(IReadOnlyList<AdverticaZoneDto> zones)
    {
        // Null yields no collisions rather than an exception, matching the other entry points.
        if (zones is null)
        {
            return Array.Empty<AdverticaFormatCollision>();
        }

        // Uses the same IsInjectable filter as selection, so disabled, Link or blank-snippet rows
        // never count toward a collision. Formats "Banner" and "banner" land in one group, and the
        // group key keeps the casing of whichever row came first.
        return zones
            .Where(IsInjectable)
            .GroupBy(z => z.Format, StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1)
            .Select(g => new AdverticaFormatCollision(g.Key, g.OrderBy(z => z.SortOrder).ToList()))
            .OrderBy(c => c.Format, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Finds injectable zones whose format <see cref="AdverticaAdFormats.AdSensePolicyRiskFormats"/>
    /// flags as AdSense-policy-unsafe. Ordered like the rest of the injectable feed (sort order,
    /// then tag) with the tag comparison case-insensitive, so the result matches what actually
    /// injects.
    /// </summary>
    public static IReadOnlyList<AdverticaZoneDto> FindAdSensePolicyRisks(
        IReadOnlyList<AdverticaZoneDto> zones)
    {
        if (zones is null)
        {
            return Array.Empty<AdverticaZoneDto>();
        }

        // The risk-format lookup uses whatever comparer that set was built with, unlike the
        // case-insensitive grouping above, so casing of Format may matter here.
        return zones
            .Where(IsInjectable)
            .Where(z => AdverticaAdFormats.AdSensePolicyRiskFormats.Contains(z.Format))
            .OrderBy(z => z.SortOrder)
            .ThenBy(z => z.TagName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>Enabled Script zone with non-whitespace snippet text — i.e. selects for injection.</summary>
    private static bool IsInjectable(AdverticaZoneDto zone) =>
        zone.Enabled
        && string.Equals(zone.Kind, "Script", StringComparison.OrdinalIgnoreCase)
        && !string.IsNullOrWhiteSpace(zone.Snippet);
}

/// <summary>
/// Two or more live zones sharing one format.
/// </summary>
public sealed record AdverticaFormatCollision(
    string Format,
    IReadOnlyList<AdverticaZoneDto> Zones);
