using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using static GarreLor.App.Shared.Services.TeamRoster;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// D.6.a (Phase D launch prep) — single source of truth for team-member
/// avatars.
///
/// <para>
/// Rendering contract:
/// <list type="bullet">
///   <item><see cref="TeamMember.PhotoUrl"/> non-empty → render
///         <c>&lt;img class="{cssClass} {cssClass}--photo"&gt;</c>
///         pointing at the photo URL with the supplied
///         <see cref="Size"/> / <see cref="Loading"/>.</item>
///   <item>Otherwise → render
///         <c>&lt;img class="{cssClass} {cssClass}--placeholder"&gt;</c>
///         pointing at the per-member deterministic placeholder.</item>
/// </list>
/// </para>
///
/// <para>
/// Placeholder URL is derived from the slug so every member
/// consistently lands on the same placeholder across renders + tests.
/// Pool size is locked at 6 per public\img\authors\.
/// </para>
/// </summary>
public class TeamMemberPhoto : ComponentBase
{
    /// <summary>
    /// Pool size of committed placeholder variants under
    /// <c>public/img/authors/placeholder-0{N}.webp</c>. Internal const so
    /// the test suite can pin the cardinality alongside the asset listing.
    /// Bumping this without committing more images yields 404s on the
    /// affected slugs — keep them in lockstep.
    /// </summary>
    internal const int PlaceholderCount = 6;

    [Inject] private IStringLocalizer<TeamResource> L { get; set; } = null!;
    /// <summary>
    /// Roster row whose photo we render. Its photo URL decides the
    /// variant and its slug picks the placeholder.
    /// </summary>
    [Parameter, EditorRequired] public TeamMember Member { get; set; } = null!;

    /// <summary>
    /// Display name shown in the alt text of both variants. Caller usually
    /// passes <c>Member.DisplayName</c> directly so culture-mapping
    /// flows through the same path the rest of the section uses.
    /// </summary>
    [Parameter, EditorRequired] public string MemberName { get; set; } = string.Empty;

    /// <summary>Role label in the photo's alt text.</summary>
    [Parameter] public string MemberRole { get; set; } = string.Empty;

    /// <summary>
    /// Width + height attributes. Default 96×96 — matches the team
    /// hero avatar size.
    /// </summary>
    [Parameter] public int Size { get; set; } = 96;

    /// <summary>
    /// CSS root. The photo variant gets <c>$&#123;CssClass&#125; $&#123;CssClass&#125;--photo</c>;
    /// the placeholder variant gets <c>$&#123;CssClass&#125; $&#123;CssClass&#125;--placeholder</c>.
    /// </summary>
    [Parameter, EditorRequired] public string CssClass { get; set; } = string.Empty;

    /// <summary>
    /// <c>loading</c> attribute on both variants. Defaults to
    /// <c>lazy</c> — appropriate for avatars below the fold. Hero /
    /// above-the-fold consumers can pass <c>eager</c> if their LCP
    /// budget requires it.
    /// </summary>
    [Parameter] public string Loading { get; set; } = "lazy";

    /// <summary>
    /// Whitespace-only URLs count as absent, so they fall through to the placeholder instead of
    /// rendering a broken img.
    /// </summary>
    private bool HasPhoto => !string.IsNullOrWhiteSpace(Member.PhotoUrl);

    private string PlaceholderUrl
    {
        get
        {
            // Slug-stable hash → variant index. Using Sum of char codes
            // instead of GetHashCode() because the latter is randomised
            // per process — a member's avatar would otherwise change
            // between runs.
            var sum = Member.Slug.Sum(c => (int)c);
            // Example: slug "ab" sums to 97 + 98 = 195, 195 % 6 = 3, so variant 4. The +1 shifts
            // the 0..5 remainder onto the 1-based file names 01..06; a negative sum cannot occur
            // because char codes are non-negative, but a slug long enough to overflow int would
            // wrap negative and yield a variant of 0 or below.
            var variant = (sum % PlaceholderCount) + 1;
            // The "0" is hard-coded in front of the index, so the name format only holds while
            // PlaceholderCount stays at 9 or below.
            return $"/_content/GarreLor.App.Shared/img/authors/placeholder-0{variant}.webp";
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The two branches use disjoint sequence numbers (0-7 and 8-15) so the diff treats a
        // switch between photo and placeholder as a different element rather than patching
        // attributes in place.
        if (HasPhoto)
        {
            builder.OpenElement(0, "img");
            builder.AddAttribute(1, "class", CssClass + " " + CssClass + "--photo");
            builder.AddAttribute(2, "src", Member.PhotoUrl);
            // Team_PhotoAlt must take two format slots, {0} for the name and {1} for the role; the
            // placeholder text only gets {0}.
            builder.AddAttribute(3, "alt", string.Format(L["Team_PhotoAlt"].Value, MemberName, MemberRole));
            builder.AddAttribute(4, "width", Size);
            builder.AddAttribute(5, "height", Size);
            builder.AddAttribute(6, "loading", Loading);
            // Distinct test ids let tests tell which variant rendered without inspecting the src.
            builder.AddAttribute(7, "data-testid", "team-member-photo");
            builder.CloseElement();
            return;
        }

        builder.OpenElement(8, "img");
        builder.AddAttribute(9, "class", CssClass + " " + CssClass + "--placeholder");
        builder.AddAttribute(10, "src", PlaceholderUrl);
        builder.AddAttribute(11, "alt", string.Format(L["Team_PhotoPlaceholderAlt"].Value, MemberName));
        builder.AddAttribute(12, "width", Size);
        builder.AddAttribute(13, "height", Size);
        builder.AddAttribute(14, "loading", Loading);
        builder.AddAttribute(15, "data-testid", "team-member-photo-placeholder");
        builder.CloseElement();
    }
}
