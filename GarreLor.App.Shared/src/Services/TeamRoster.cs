using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Single source of truth for the public About-team roster — both the grid of
/// cards on <c>/about?section=team</c> and the per-member detail page at
/// <c>/about/team/{Slug}</c> read from this list, so a photo / link / role change
/// lands in one place.
/// </summary>
/// <remarks>
/// Missing links render nothing rather than a dead anchor: a row with null on
/// every channel is a member with a short bio and no handles.
/// </remarks>
public static class TeamRoster
{
    // The same certification can be re-issued and both rows should stay.
    // Do not de-dup them.

    private static readonly TeamCertification[] Member1Certifications =
    [
        new("GitHub Foundations", 2025, 6),
        new("Microsoft Certified: Azure Administrator Associate", 2025, 5),
        new("GitHub Actions", 2025, 5),
        new("Microsoft Certified: Azure AI Engineer Associate", 2024, 5),
        new("Microsoft Certified: Azure AI Fundamentals", 2024, 2),
        new("Microsoft Certified: DevOps Engineer Expert", 2022, 7),
        new("Microsoft Certified: Azure Data Fundamentals", 2022, 6),
        new("Microsoft Certified: Azure Developer Associate", 2021, 1),
        new("Microsoft Certified: Azure Fundamentals", 2020, 5),
    ];

    /// <summary>
    /// Order here is the grid's card order. Slugs should stay unique, since Find returns only the
    /// first match and a duplicate would be unreachable on its own detail page.
    /// </summary>
    public static readonly IReadOnlyList<TeamMember> Members =
    [
        new("team-member-1",
            NameKey: "Team_Member1_Name", RoleKey: "Team_Member1_Role", BioKey: "Team_Member1_Bio",
            Website: "https://www.member1.example",
            LinkedIn: "https://www.linkedin.com/in/team-member-1/",
            Facebook: "https://www.facebook.com/team.member1",
            GitHub: "https://github.com/team-member-1",
            Certifications: Member1Certifications),

        new("team-member-2",
            NameKey: "Team_Member2_Name", RoleKey: "Team_Member2_Role", BioKey: "Team_Member2_Bio",
            Website: "https://www.member2.example/"),

        new("team-member-3",
            NameKey: "Team_Member3_Name", RoleKey: "Team_Member3_Role", BioKey: "Team_Member3_Bio",
            LinkedIn: "https://www.linkedin.com/in/team-member-3/"),

        new("team-member-4",
            NameKey: "Team_Member4_Name", RoleKey: "Team_Member4_Role", BioKey: "Team_Member4_Bio",
            LinkedIn: "https://www.linkedin.com/in/team-member-4/"),

        new("team-member-5",
            NameKey: "Team_Member5_Name", RoleKey: "Team_Member5_Role", BioKey: "Team_Member5_Bio",
            Facebook: "https://www.facebook.com/team.member5",
            Instagram: "https://www.instagram.com/teammember5/",
            X: "https://x.com/teammember5",
            Imdb: "https://www.imdb.com/name/nm0000000/"),

        new("team-member-6",
            NameKey: "Team_Member6_Name", RoleKey: "Team_Member6_Role", BioKey: "Team_Member6_Bio",
            LinkedIn: "https://www.linkedin.com/in/team-member-6/",
            Facebook: "https://www.facebook.com/team.member6"),

        new("team-member-7",
            NameKey: "Team_Member7_Name", RoleKey: "Team_Member7_Role", BioKey: "Team_Member7_Bio"),

        new("team-member-8",
            NameKey: "Team_Member8_Name", RoleKey: "Team_Member8_Role", BioKey: "Team_Member8_Bio",
            Website: "https://www.member8.example/",
            LinkedIn: "https://www.linkedin.com/in/team-member-8/"),

        new("team-member-9",
            NameKey: "Team_Member9_Name", RoleKey: "Team_Member9_Role", BioKey: "Team_Member9_Bio",
            LinkedIn: "https://www.linkedin.com/in/team-member-9/",
            Facebook: "https://www.facebook.com/team.member9"),
    ];

    /// <summary>Case-insensitive slug lookup; null when nothing matches.</summary>
    public static TeamMember? Find(string? slug)
    {
        // Null, empty and all-whitespace slugs never match any member, so they short-circuit to
        // null before the list is scanned.
        if (string.IsNullOrWhiteSpace(slug))
        {
            return null;
        }

        // Trimming the incoming slug lets a route value like " Team-Member-1 " still resolve,
        // while the stored slugs are compared as written.
        return Members.FirstOrDefault(m => string.Equals(m.Slug, slug.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A certification the member holds, dated by the month it was issued.
    /// </summary>
    /// <remarks>
    /// <see cref="Year"/> and <see cref="Month"/> are stored raw and formatted at
    /// display time (<see cref="IssuedLabel"/>) in the current UI culture, not
    /// pre-formatted.
    /// </remarks>
    public sealed record TeamCertification(string Name, int Year, int Month)
    {
        /// <summary>
        /// Day is pinned to 1 because only the issue month is kept. Month must be 1 to 12 or the
        /// DateTime constructor throws; for example (2025, 6) renders as "June 2025" under an
        /// English UI culture.
        /// </summary>
        public string IssuedLabel => new DateTime(Year, Month, 1).ToString("MMMM yyyy", CultureInfo.CurrentUICulture);
    }

    /// <summary>
    /// Every link is optional and defaults to null, so a member can be declared with only the slug
    /// and the three resource keys.
    /// </summary>
    public sealed record TeamMember(
        // Stable URL segment for the detail page, so links don't hinge on how a
        // title happens to be spelled in any given locale.
        string Slug,

        // Resource keys, not baked English text: both the grid on /about?section=team
        // and the detail page resolve these against the current .resx set, so they
        // localise to whatever language the user is switching to rather than
        // freezing one string into this data file.
        string NameKey,
        string RoleKey,
        string BioKey,

        string? PhotoUrl = null,
        string? Website = null,
        string? LinkedIn = null,
        string? Facebook = null,
        string? GitHub = null,
        string? Instagram = null,
        string? X = null,
        string? Imdb = null,
        IReadOnlyList<TeamCertification>? Certifications = null)
    {
        /// <summary>
        /// Whitespace-only strings count as absent, the same test ExternalUrls applies, so this is
        /// true exactly when ExternalUrls is non-empty.
        /// </summary>
        public bool HasAnyLink => !string.IsNullOrWhiteSpace(Website)
            || !string.IsNullOrWhiteSpace(LinkedIn)
            || !string.IsNullOrWhiteSpace(Facebook)
            || !string.IsNullOrWhiteSpace(GitHub)
            || !string.IsNullOrWhiteSpace(Instagram)
            || !string.IsNullOrWhiteSpace(X)
            || !string.IsNullOrWhiteSpace(Imdb);

        /// <summary>
        /// Covers both a null list and an empty one, so the view can skip the section without
        /// checking for null itself.
        /// </summary>
        public bool HasCertifications => Certifications is { Count: > 0 };

        /// <summary>
        /// Built from the raw slug, matching the route that Find resolves.
        /// </summary>
        public string DetailPath => "/about/team/" + Slug;

        /// <summary>
        /// External (not in-SPA) URLs, in display order, with empty channels left out.
        /// </summary>
        public IReadOnlyList<string> ExternalUrls => new[] { Website, LinkedIn, Imdb, GitHub, Instagram, X, Facebook }
            .Where(u => !string.IsNullOrWhiteSpace(u))
            .Select(u => u!)
            .ToArray();
    }
}
