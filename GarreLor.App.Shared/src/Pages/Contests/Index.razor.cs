/*
 * Lists published contests on a public page. They are fetched once in OnInitializedAsync and
 * partitioned by status into running, upcoming and finished lists that the render reads. Upcoming
 * contests are ordered by start, soonest first, and finished ones by end, most recent first;
 * running contests keep the order the API returned. The OpenGraph block carries a JSON-LD document
 * built from the full list, plus a noindex directive only when the loaded list is empty. Each
 * section renders through RenderSectionV2, which emits one linked card per contest via RenderCard.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Contests;

/// <summary>
/// Public catalog of contests grouped into Running, Upcoming and Finished sections.
/// Sample contests get a small badge on the cover.
/// </summary>
[Route("/contests")]
public class Index : ComponentBase
{
    private const string ScopeAttribute = "b-nd8k4x8a6z";

    [Inject] private IStringLocalizer<ContestsResource> L { get; set; } = null!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    private bool _loading = true;
    /// <summary>
    /// Starts as an empty array rather than null, so the first render can pass it to the JSON-LD
    /// builder and read its Count before the API call returns.
    /// </summary>
    private IReadOnlyList<ContestSummaryDto> _contests = Array.Empty<ContestSummaryDto>();
    /// <summary>
    /// The three section lists are filled from _contests in OnInitializedAsync and are read only
    /// after _loading turns false.
    /// </summary>
    private List<ContestSummaryDto> _running = new();
    private List<ContestSummaryDto> _upcoming = new();
    private List<ContestSummaryDto> _finished = new();

    /// <summary>
    /// While loading the directive is null, and after a load with three contests it stays null.
    /// After a load with none it becomes "noindex,follow", keeping an empty catalog out of search
    /// indexes while its links are still followed.
    /// </summary>
    private string? RobotsDirective => _loading || _contests.Count > 0 ? null : "noindex,follow";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<OpenGraphTags>(0);
        __builder.AddComponentParameter(1, "Title", L["Contests_MetaTitle"].Value);
        __builder.AddComponentParameter(2, "Description", L["Contests_MetaDescription"].Value);
        __builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl("/contests"));
        __builder.AddComponentParameter(4, "RobotsDirective", RobotsDirective);
        // Rebuilt on every render from the complete list, independent of the status sections.
        __builder.AddComponentParameter(5, "JsonLdDocument", SchemaOrgBuilder.BuildContestsDocument(_contests, ShareUrls));
        __builder.CloseComponent();

        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "contests-page");
        __builder.AddAttribute(9, "data-testid", "contests-page");
        __builder.AddAttribute(10, ScopeAttribute);

        __builder.OpenComponent<PageHero>(11);
        __builder.AddComponentParameter(12, "Title", L["Contests_Title"].Value);
        __builder.AddComponentParameter(13, "Description", L["Contests_Subtitle"].Value);
        __builder.CloseComponent();

        // The loading check comes first because _contests is empty both before loading and after a
        // load that returned nothing.
        if (_loading)
        {
            __builder.OpenElement(14, "p");
            __builder.AddAttribute(15, "class", "contests-page__loading");
            __builder.AddAttribute(16, ScopeAttribute);
            __builder.AddContent(17, L["Contests_Loading"].Value);
            __builder.CloseElement();
        }
        else if (_contests.Count == 0)
        {
            __builder.OpenComponent<EmptyState>(18);
            __builder.AddComponentParameter(19, "Title", L["Contests_Empty"].Value);
            __builder.CloseComponent();
        }
        else
        {
            // Only the finished section passes hideWhenEmpty as true. Running and upcoming always
            // render their heading, showing their empty text when they have no entries.
            __builder.AddContent(20, RenderSectionV2(L["Contests_Section_Running"].Value, _running, L["Contests_Section_RunningEmpty"].Value, false));
            __builder.AddContent(21, RenderSectionV2(L["Contests_Section_Upcoming"].Value, _upcoming, L["Contests_Section_UpcomingEmpty"].Value, false));
            __builder.AddContent(22, RenderSectionV2(L["Contests_Section_Finished"].Value, _finished, L["Contests_Section_FinishedEmpty"].Value, true));
        }

        __builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Runs once per component instance; the list is not reloaded afterwards.
        _contests = await ApiClient.ListPublishedContestsAsync();
        // A contest whose status is none of the three codes counts toward _contests, so the
        // page-level empty state is skipped, but the contest appears in no section.
        _running = _contests.Where(c => c.Status == ContestStatusCode.Running).ToList();
        _upcoming = _contests.Where(c => c.Status == ContestStatusCode.Upcoming).OrderBy(c => c.StartsAt).ToList();
        _finished = _contests.Where(c => c.Status == ContestStatusCode.Finished).OrderByDescending(c => c.EndsAt).ToList();
        _loading = false;
    }

    /// <summary>
    /// Returns a deferred fragment that captures its arguments. It runs when the outer render adds
    /// it as content, writing through the builder it is handed rather than the outer one.
    /// </summary>
    private RenderFragment RenderSectionV2(string title, List<ContestSummaryDto> items, string emptyText, bool hideWhenEmpty) => __builder =>
    {
        // Returning before the section is opened emits nothing at all, not even the heading.
        if (hideWhenEmpty && items.Count == 0)
        {
            return;
        }

        __builder.OpenElement(23, "section");
        __builder.AddAttribute(24, "class", "contests-page__section");
        __builder.AddAttribute(25, ScopeAttribute);

        __builder.OpenElement(26, "h2");
        __builder.AddAttribute(27, "class", "contests-page__section-title");
        __builder.AddAttribute(28, ScopeAttribute);
        __builder.AddContent(29, title);
        __builder.CloseElement();

        if (items.Count == 0)
        {
            __builder.OpenComponent<EmptyState>(30);
            __builder.AddComponentParameter(31, "Title", emptyText);
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenElement(32, "div");
            __builder.AddAttribute(33, "class", "contests-page__grid");
            __builder.AddAttribute(34, ScopeAttribute);
            foreach (var contest in items)
            {
                // Each card is its own fragment, so its elements are placed inside this grid div.
                __builder.AddContent(35, RenderCard(contest));
            }
            __builder.CloseElement();
        }

        __builder.CloseElement();
    };

    private RenderFragment RenderCard(ContestSummaryDto c) => __builder =>
    {
        // The slug is escaped as a single path segment, so "spring prose" becomes
        // "spring%20prose"; the year is inserted as the interpolation formats it.
        var href = $"/contests/{c.Year}/{Uri.EscapeDataString(c.Slug)}";
        // Every status other than Upcoming and Running, including any unrecognized code, gets the
        // Finished label.
        var statusLabel = c.Status switch
        {
            ContestStatusCode.Upcoming => L["Contests_Status_Upcoming"].Value,
            ContestStatusCode.Running => L["Contests_Status_Running"].Value,
            _ => L["Contests_Status_Finished"].Value,
        };

        __builder.OpenElement(36, "a");
        __builder.AddAttribute(37, "class", "contests-page__card");
        __builder.AddAttribute(38, "data-testid", "contest-card");
        // The raw status value is exposed as data-status on both the card and the status badge,
        // separate from the localized label text.
        __builder.AddAttribute(39, "data-status", c.Status);
        __builder.AddAttribute(40, "href", href);
        __builder.AddAttribute(41, ScopeAttribute);

        __builder.OpenElement(42, "div");
        __builder.AddAttribute(43, "class", "contests-page__card-image-wrap");
        __builder.AddAttribute(44, ScopeAttribute);
        // A null or empty thumbnail URL replaces the image with a block showing the contest year,
        // marked aria-hidden so assistive technology skips it.
        if (!string.IsNullOrEmpty(c.ThumbnailImageUrl))
        {
            __builder.OpenElement(45, "img");
            __builder.AddAttribute(46, "class", "contests-page__card-image");
            __builder.AddAttribute(47, "src", c.ThumbnailImageUrl);
            // The contest title doubles as the image's alt text.
            __builder.AddAttribute(48, "alt", c.Title);
            __builder.AddAttribute(49, "loading", "lazy");
            __builder.AddAttribute(50, ScopeAttribute);
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(51, "div");
            __builder.AddAttribute(52, "class", "contests-page__card-image-fallback");
            __builder.AddAttribute(53, "aria-hidden", "true");
            __builder.AddAttribute(54, ScopeAttribute);
            __builder.AddContent(55, c.Year);
            __builder.CloseElement();
        }
        // The sample badge sits inside the image wrapper, after the image or fallback block.
        if (c.IsSample)
        {
            __builder.OpenElement(56, "span");
            __builder.AddAttribute(57, "class", "contests-page__sample-badge");
            __builder.AddAttribute(58, "data-testid", "contest-sample-badge");
            __builder.AddAttribute(59, ScopeAttribute);
            __builder.AddContent(60, L["Contests_SampleBadge"].Value);
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.OpenElement(62, "div");
        __builder.AddAttribute(63, "class", "contests-page__card-body");
        __builder.AddAttribute(64, ScopeAttribute);

        __builder.OpenElement(65, "div");
        __builder.AddAttribute(66, "class", "contests-page__card-meta");
        __builder.AddAttribute(67, ScopeAttribute);

        __builder.OpenElement(68, "span");
        __builder.AddAttribute(69, "class", "contests-page__card-status");
        __builder.AddAttribute(70, "data-status", c.Status);
        __builder.AddAttribute(71, ScopeAttribute);
        __builder.AddContent(72, statusLabel);
        __builder.CloseElement();

        __builder.OpenElement(74, "span");
        __builder.AddAttribute(75, "class", "contests-page__card-dates");
        __builder.AddAttribute(76, ScopeAttribute);
        __builder.AddContent(77, FormatRange(c.StartsAt, c.EndsAt));
        __builder.CloseElement();

        __builder.CloseElement();

        __builder.OpenElement(79, "h3");
        __builder.AddAttribute(80, "class", "contests-page__card-title");
        __builder.AddAttribute(81, ScopeAttribute);
        __builder.AddContent(82, c.Title);
        __builder.CloseElement();

        // The subtitle paragraph is emitted only for a non-empty subtitle, so cards without one
        // carry no empty element.
        if (!string.IsNullOrEmpty(c.Subtitle))
        {
            __builder.OpenElement(83, "p");
            __builder.AddAttribute(84, "class", "contests-page__card-subtitle");
            __builder.AddAttribute(85, ScopeAttribute);
            __builder.AddContent(86, c.Subtitle);
            __builder.CloseElement();
        }

        // Closes the card body, then the anchor opened at the start of the card.
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// ToLocalTime shifts Utc and Unspecified values into the time zone of the process doing the
    /// render and leaves Local values unchanged. Both ends use the short date pattern "d" joined by
    /// an en dash: the start through the interpolation, which formats with CurrentCulture, and the
    /// end with CurrentUICulture passed explicitly.
    /// </summary>
    private static string FormatRange(DateTime starts, DateTime ends)
    {
        var culture = System.Globalization.CultureInfo.CurrentUICulture;
        var startLocal = starts.ToLocalTime();
        var endLocal = ends.ToLocalTime();
        return $"{startLocal:d} – {endLocal.ToString("d", culture)}";
    }
}
