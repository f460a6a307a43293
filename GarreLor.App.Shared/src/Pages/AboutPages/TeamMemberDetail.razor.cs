using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using static GarreLor.App.Shared.Services.TeamRoster;

namespace GarreLor.App.Shared.Pages.AboutPages;

/// <summary>
/// Per-member detail page, reached from the team page. It shows a person's role, bio,
/// certifications and connected links.
///
/// The route binds <see cref="Slug"/> at OnParametersSet, and an unknown slug — including a child
/// rendered with no Slug — renders the not-found state rather than throwing. The not-found state
/// carries its own noindex robots directive.
/// </summary>
[Route("/about/team/{Slug}")]
public partial class TeamMemberDetail : ComponentBase
{
    [Parameter] public string? Slug { get; set; }
    [Inject] private IStringLocalizer<TeamResource> L { get; set; } = null!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;

    private TeamMember? _member;

    /// <summary>
    /// Runs on every parameter change, so navigating between members on the same component instance
    /// re-resolves the member instead of keeping the previous one.
    /// </summary>
    protected override void OnParametersSet() => _member = TeamRoster.Find(Slug);

    /// <summary>
    /// Empty rather than null keeps the string.Format calls and markup bindings free of null
    /// checks.
    /// </summary>
    private string Name => _member is null ? string.Empty : L[_member.NameKey].Value;

    private string Role => _member is null ? string.Empty : L[_member.RoleKey].Value;

    // An unresolved slug points its canonical URL at the team listing.
    private string CanonicalPath => _member?.DetailPath ?? "/about/team";

    /// <summary>
    /// Null leaves the robots tag to its default for real members; only the not-found state is kept
    /// out of the index while its links are still followed.
    /// </summary>
    private string? RobotsDirective => _member is null ? "noindex,follow" : null;

    private string MetaTitle => _member is null
        ? L["Team_Detail_NotFoundTitle"]
        : string.Format(L["Team_Detail_TitleFormat"], Name, Role);

    private string MetaDescription => _member is null
        ? L["Team_Detail_NotFoundBody"]
        : string.Format(L["Team_Detail_DescriptionFormat"], Name, Role);

    /// <summary>
    /// With no member resolved, the page still emits structured data, but for the whole team built
    /// from every roster entry rather than for one person, so the not-found page describes the
    /// listing its canonical URL points at.
    /// </summary>
    private string JsonLd => _member is null
        ? SchemaOrgBuilder.BuildTeamDocument(
            ShareUrls,
            L["Team_Title"],
            L["Team_Subtitle"],
            TeamRoster.Members
                .Select(m => new SchemaOrgBuilder.TeamMemberNode(
                    L[m.NameKey].Value, L[m.RoleKey].Value, m.DetailPath, m.ExternalUrls))
                .ToList())
        : SchemaOrgBuilder.BuildTeamMemberDocument(
            ShareUrls,
            new SchemaOrgBuilder.TeamMemberNode(Name, Role, _member.DetailPath, _member.ExternalUrls),
            L[_member.BioKey].Value);
}
