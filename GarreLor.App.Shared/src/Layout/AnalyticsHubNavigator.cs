using System.Collections.Generic;
using System.Linq;

namespace GarreLor.App.Shared.Layout;

/// <summary>
/// One tab of the analytics-hub bar. It matches its own path exactly and, with
/// <paramref name="MatchesChildren"/>, every path below it.
/// </summary>
/// <param name="Href">The tab's destination - a relative Blazor route.</param>
/// <param name="LabelKey">The tab's translation key. Every tab is named, so the bar is text, never an unlabelled icon.</param>
/// <param name="MatchesChildren">True only for the Short links tab, whose route owns the rest of the subtree.</param>
public sealed record AnalyticsHubLink(string Href, string LabelKey, bool MatchesChildren = false)
{
    public bool Matches(string currentPath)
    {
        // Only Href is trimmed. currentPath must already be trailing-slash-free, as CurrentPath()
        // produces, or "/management/analytics/" would not match.
        var route = Href.TrimEnd('/');
        
        if (string.Equals(currentPath, route, System.StringComparison.OrdinalIgnoreCase))
            return true;

        // Appending "/" keeps a sibling such as "/management/short-links-old" out, while
        // "/management/short-links/abc" matches.
        return MatchesChildren && currentPath.StartsWith(route + "/", System.StringComparison.OrdinalIgnoreCase);
    }
}

/// <param name="Key">The menu entry's key, used to `@key` the iteration.</param>
/// <param name="LabelKey">The dropdown button's own translation key.</param>
/// <param name="Members">The dropdown's entries, each a full-viewport destination rather than an anchor jump.</param>
public sealed record AnalyticsHubGroup(string Key, string LabelKey, IReadOnlyList<AnalyticsHubLink> Members)
{
    /// <summary>
    /// Members[0] throws on an empty list. Every group in All has at least one member.
    /// </summary>
    public AnalyticsHubLink Primary => Members[0];

    /// True when the group has more than one destination - only then does hovering open anything.
    public bool HasSubNav => Members.Count > 1;

    /// <summary>
    /// A group is active when any member matches, so the dropdown face highlights for its sub-pages
    /// too.
    /// </summary>
    public bool Matches(string currentPath) => Members.Any(m => m.Matches(currentPath));
}

/// <summary>
/// The analytics hub's navigation model: the hub's pages grouped into
/// dropdown menus, plus the digest settings page.
/// </summary>
public static class AnalyticsHubGroups
{
    /// <summary>
    /// Digest is not in All, so ActiveGroup returns null on the digest page.
    /// </summary>
    public static readonly AnalyticsHubLink Digest = new("/management/analytics/digest", "Analytics_Hub_DigestSettings");

    /// <summary>
    /// The menu itself. Each is a dropdown: the button face is the group, and
    /// its entries are full-viewport destinations rather than anchor jumps.
    /// </summary>
    public static readonly IReadOnlyList<AnalyticsHubGroup> All =
    [
        new("overview", "Analytics_Hub_Overview",
            [new("/management/analytics", "Analytics_Hub_Overview")]),
        new("content", "Analytics_Hub_Group_Content",
            [
                new("/management/analytics/reading", "Analytics_Hub_Reading"),
                new("/management/analytics/audio", "Analytics_Hub_Audio"),
                new("/management/analytics/engagement", "Analytics_Hub_Engagement")
            ]),
        new("audience", "Analytics_Hub_Audience",
            [
                new("/management/analytics/audience", "Analytics_Hub_Audience"),
                new("/management/analytics/channels", "Analytics_Hub_Channels")
            ]),
        new("growth", "Analytics_Hub_Group_Growth",
            [
                new("/management/analytics/funnel", "Analytics_Hub_Funnel"),
                new("/management/analytics/social", "Analytics_Hub_Social"),
                // MatchesChildren so the match includes the subtree - a click-through landing on
                // /management/short-links/{code} is still inside the Short links tab.
                new("/management/short-links", "Analytics_Hub_ShortLinks", MatchesChildren: true)
            ]),
        new("explorer", "Analytics_Hub_Explorer",
            [new("/management/analytics/explorer", "Analytics_Hub_Explorer")])
    ];

    /// Every destination in the menu plus the digest settings.
    public static IEnumerable<AnalyticsHubLink> AllLinks =>
        [.. All.SelectMany(g => g.Members), Digest];

    /// <summary>
    /// The first match in All order wins. Overview matches only the exact "/management/analytics"
    /// path, because it lacks MatchesChildren, so "/management/analytics/reading" resolves to the
    /// content group.
    /// </summary>
    public static AnalyticsHubGroup? ActiveGroup(string currentPath) => All.FirstOrDefault(g => g.Matches(currentPath));
}
