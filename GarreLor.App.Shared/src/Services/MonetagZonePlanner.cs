using System;
using System.Collections.Generic;
using System.Linq;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs.Ads;
using GarreLor.Shared.Monetization;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Pure, network-free rules that decide WHICH Monetag database zones the global injector should
/// inject on the current page, and how zones relate to each other in the admin's "generate code"
/// view.
///
/// <para>Surface gating (ad-free pages, ads off, the Monetag master switch) is supplied by the
/// caller. This class adds the per-zone runtime <em>validity</em> filter: <c>Enabled</c>,
/// <c>Kind == "Script"</c>, non-empty snippet.</para>
/// </summary>
public static class MonetagZonePlanner
{
    /// <summary>
    /// The zones the injector should inject, given the surface gates. Empty list = inject nothing.
    ///
    /// <list type="number">
    ///   <item><description><paramref name="isAdFreeSurface"/> → nothing.</description></item>
    ///   <item><description>ads off / Monetag master switch off → nothing.</description></item>
    ///   <item><description>a non-empty row set → exactly the valid rows (<see cref="IsInjectable"/>),
    ///   ordered by <c>SortOrder</c>, then <c>ZoneId</c> ordinal-ignore-case, each contributing its
    ///   raw <c>Snippet</c> verbatim.</description></item>
    ///   <item><description>no rows + a non-empty <paramref name="fallbackSnippet"/> → the fallback
    ///   snippet alone.</description></item>
    /// </list>
    /// </summary>
    public static IReadOnlyList<string> SelectInjectableSnippets(
        IReadOnlyList<MonetagZoneDto>? zones,
        bool adsEnabled,
        bool monetagMasterEnabled,
        bool isAdFreeSurface,
        string? fallbackSnippet)
    {
        // Surface gates win over everything, including a configured fallback snippet, so an
        // ad-free page never gets even the fallback.
        if (isAdFreeSurface || !adsEnabled || !monetagMasterEnabled)
        {
            return [];
        }

        // The fallback only applies when the row set is null or empty; if rows exist but none are
        // injectable, the result is empty and the fallback is not used.
        if (zones is null || zones.Count == 0)
        {
            // A whitespace-only fallback counts as absent, matching the snippet rule in
            // IsInjectable.
            return string.IsNullOrWhiteSpace(fallbackSnippet) ? [] : [fallbackSnippet];
        }

        // ZoneId breaks SortOrder ties so the injection order stays stable across refreshes; for
        // example, two zones at SortOrder 0 named "b" and "A" inject as "A" then "b".
        return zones
            .Where(IsInjectable)
            .OrderBy(z => z.SortOrder)
            .ThenBy(z => z.ZoneId, StringComparer.OrdinalIgnoreCase)
            .Select(z => z.Snippet)
            .ToList();
    }

    /// <summary>
    /// A zone is runtime-injectable iff it is enabled, is a <c>Script</c> zone, and carries a
    /// non-empty snippet.
    /// </summary>
    public static bool IsInjectable(MonetagZoneDto zone)
        => zone.Enabled
            && string.Equals(zone.Kind, "Script", StringComparison.OrdinalIgnoreCase)
            && !string.IsNullOrWhiteSpace(zone.Snippet);

    /// <summary>
    /// Expands a zone's stored <c>Format</c> into the concrete Monetag formats:
    ///   <list type="bullet">
    ///     <item><description><c>MultiTag</c> → its component bundle
    ///     (<see cref="MonetagAdFormats.MultiTagComponents"/>).</description></item>
    ///     <item><description><c>DirectLink</c> (and empty) → <c>[]</c>.</description></item>
    ///     <item><description>any other non-empty format → itself.</description></item>
    ///   </list>
    /// </summary>
    public static IReadOnlyList<string> ExpandFormats(MonetagZoneDto zone)
    {
        // This returns the shared MultiTagComponents list itself, not a copy, so callers must not
        // cast it back and mutate it.
        if (string.Equals(zone.Format, "MultiTag", StringComparison.OrdinalIgnoreCase))
        {
            return MonetagAdFormats.MultiTagComponents;
        }

        // DirectLink expands to no formats, so it never takes part in a collision or a policy-risk
        // check.
        if (string.Equals(zone.Format, "DirectLink", StringComparison.OrdinalIgnoreCase))
        {
            return [];
        }

        // A blank Format also yields no formats, which keeps whitespace keys out of the collision
        // dictionary.
        return string.IsNullOrWhiteSpace(zone.Format) ? [] : [zone.Format];
    }

    /// <summary>
    /// Groups of two or more injectable zones that expand to the SAME format, so the admin view can
    /// warn before generating their code side by side. One group per offending format, ordered by
    /// format (ordinal-ignore-case), zones ordered by <c>SortOrder</c> then <c>ZoneId</c>; empty
    /// when every format is distinct.
    /// </summary>
    public static IReadOnlyList<MonetagFormatCollision> FindFormatCollisions(
        IEnumerable<MonetagZoneDto> zones)
    {
        // The case-insensitive keys make "Popunder" and "popunder" fall into one collision group.
        var byFormat = new Dictionary<string, List<MonetagZoneDto>>(StringComparer.OrdinalIgnoreCase);
        // A null sequence is treated as empty, so the admin view gets an empty list instead of an
        // exception.
        foreach (var zone in (zones ?? Enumerable.Empty<MonetagZoneDto>()).Where(IsInjectable))
        {
            // A MultiTag zone adds itself under each component format, so one MultiTag plus one
            // standalone zone of a component format already counts as a collision.
            foreach (var format in ExpandFormats(zone))
            {
                if (!byFormat.TryGetValue(format, out var list))
                {
                    list = [];
                    byFormat[format] = list;
                }

                // A zone whose expansion lists the same format twice would be added twice and
                // could form a group on its own.
                list.Add(zone);
            }
        }

        // A group is only reported when at least two entries share a format; single-use formats
        // are left out.
        return byFormat
            .Where(kv => kv.Value.Count > 1)
            .OrderBy(kv => kv.Key, StringComparer.OrdinalIgnoreCase)
            .Select(kv => new MonetagFormatCollision(
                kv.Key,
                [.. kv.Value.OrderBy(z => z.SortOrder)
                    .ThenBy(z => z.ZoneId, StringComparer.OrdinalIgnoreCase)]))
            .ToList();
    }

    /// <summary>
    /// Google AdSense policy advisory: injectable zones that expand to any format listed in
    /// <see cref="MonetagAdFormats.AdSensePolicyRiskFormats"/>. Advisory only; nothing here gates the
    /// injector. Ordered by <c>SortOrder</c>, then <c>ZoneId</c> ordinal-ignore-case; empty when
    /// none are at risk. Evaluated over the same <see cref="IsInjectable"/> subset as every other
    /// reader, so a disabled or empty-snippet row never triggers a warning.
    /// </summary>
    public static IReadOnlyList<MonetagZoneDto> FindAdSensePolicyRisks(
        IEnumerable<MonetagZoneDto> zones)
        => (zones ?? Enumerable.Empty<MonetagZoneDto>())
            .Where(IsInjectable)
            .Where(z => ExpandFormats(z).Any(
                f => MonetagAdFormats.AdSensePolicyRiskFormats.Contains(
                    f, StringComparer.OrdinalIgnoreCase)))
            .OrderBy(z => z.SortOrder)
            .ThenBy(z => z.ZoneId, StringComparer.OrdinalIgnoreCase)
            .ToList();
}

/// <summary>
/// One collision group: the injectable zones that expand to the same <paramref name="Format"/>.
/// </summary>
public sealed record MonetagFormatCollision(string Format, IReadOnlyList<MonetagZoneDto> Zones);
