/*
 * Renders an author-facing insights page for one story: performance tiles, all-time ad and Premium
 * earnings, and a monthly earnings table. OnParametersSetAsync clears all per-story fields and
 * loads the story and its author. It checks access through IsStoryOwnerOrStaff, then fetches
 * insights, earnings, monthly and Premium data in parallel and folds them into fields.
 * BuildRenderTree only reads those fields. It shows just the page title until the access check
 * completes, then either a denied panel or the hero, a loading or empty message, and the
 * performance and monthly sections. FormatDwell and FormatEur turn raw milliseconds and integer
 * euro cents into display strings.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.RevenueShare;
using System.Globalization;

namespace GarreLor.App.Shared.Pages.Stories;

/// <summary>Author-only story insights: performance and earnings.</summary>
[Route("/stories/{Slug}/insights")]
public class Insights : ComponentBase
{
    [Inject]
    private IStringLocalizer<ProfileResource> L { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private IAuthState AuthState { get; set; } = null!;

    [Inject]
    private IGarreLorApiClient Api { get; set; } = null!;

    [Parameter]
    public string Slug { get; set; } = string.Empty;

    /// <summary>
    /// Starts true so the first content render after the access check can show the loading message;
    /// OnParametersSetAsync sets it back to true on every parameter change.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Gates all content below the page title; it stays false while loads are in flight so the
    /// denied panel is not drawn merely because _isAllowed has not been set yet.
    /// </summary>
    private bool _authorizationChecked;
    /// <summary>
    /// Set only when the story exists and the current user passes IsStoryOwnerOrStaff; a missing
    /// story therefore also leads to the denied panel.
    /// </summary>
    private bool _isAllowed;
    private string? _storyTitle;
    private AnalyticsAuthorStoryInsightDto? _storyInsight;
    /// <summary>
    /// Replaced with a new list on each load rather than cleared, so the list from the previous
    /// slug is dropped.
    /// </summary>
    private List<AuthorStoryMonthEarningsDto> _monthlyEarnings = new();
    /// <summary>
    /// Keys are calendar (year, month) pairs; each value is the sum of this story's Premium cents
    /// for that month, and a missing key renders as a dash.
    /// </summary>
    private readonly Dictionary<(int Year, int Month), long> _premiumByMonth = new();
    /// <summary>
    /// Stays zero when the author's earnings list has no entry for this story.
    /// </summary>
    private long _allTimeEarningsCents;
    /// <summary>
    /// Drives whether the earnings tile gets the extra unpriced-impressions line; zero means no
    /// line.
    /// </summary>
    private int _allTimeUnpricedCount;
    /// <summary>
    /// Running total over every month's Premium lines for this story, accumulated in the same loop
    /// that fills _premiumByMonth.
    /// </summary>
    private long _allTimePremiumCents;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The title is emitted before the authorization gate, so it appears even while loading and
        // on the denied panel.
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(0, L["StoryInsights_PageTitle"].Value);
            title.AddContent(1, " — GarreLor");
        }));
        builder.CloseComponent();

        if (!_authorizationChecked)
        {
            return;
        }

        if (!_isAllowed)
        {
            // Wrapping the helper in a region gives its own sequence numbers, starting at 0, a
            // separate scope so they cannot clash with this method's numbers.
            builder.OpenRegion(2);
            RenderDenied(builder);
            builder.CloseRegion();
            return;
        }

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "story-insights");
        builder.AddAttribute(5, "data-testid", "story-insights-page");

        builder.OpenComponent<PageHero>(6);
        builder.AddComponentParameter(7, "Title", L["StoryInsights_PageTitle"].Value);
        // Falls back to the route slug when no title was stored.
        builder.AddComponentParameter(8, "Eyebrow", _storyTitle ?? Slug);
        builder.AddComponentParameter(9, "Breadcrumb", (RenderFragment)RenderBreadcrumb);
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "os-page__content");
        // Loading takes precedence; only after loading ends does a null insight choose the empty
        // message over the two data sections.
        if (_loading)
        {
            RenderMessageSection(builder, 12, "story-insights__loading", "StoryInsights_Loading");
        }
        else if (_storyInsight is null)
        {
            // _storyInsight is null when the insights list had no entry whose StoryId matches this
            // story.
            RenderMessageSection(builder, 13, "story-insights__empty", "StoryInsights_Empty");
        }
        else
        {
            builder.OpenRegion(14);
            RenderPerformance(builder, _storyInsight);
            builder.CloseRegion();

            builder.OpenRegion(15);
            RenderMonthly(builder);
            builder.CloseRegion();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Shown to anyone who fails the access check, including when the slug resolved to no story.
    /// </summary>
    private void RenderDenied(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "developer-gate");
        builder.AddAttribute(2, "data-testid", "story-insights-denied");

        builder.OpenElement(3, "h1");
        builder.AddAttribute(4, "class", "developer-gate__title");
        builder.AddContent(5, L["AuthorInsights_Denied_Title"].Value);
        builder.CloseElement();

        builder.OpenElement(6, "p");
        builder.AddAttribute(7, "class", "developer-gate__message");
        builder.AddContent(8, L["AuthorInsights_Denied_Message"].Value);
        builder.CloseElement();

        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "class", "os-btn os-btn-outline");
        builder.AddAttribute(11, "type", "button");
        // The callback is bound to this component so Blazor re-renders it after the click handler
        // runs.
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToStory));
        builder.AddContent(13, L["StoryInsights_BackToStory"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BackToStory()
    {
        // Goes back to the public story page for the same slug that the breadcrumb links to.
        Navigation.NavigateTo("/stories/" + Slug);
    }

    private void RenderBreadcrumb(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", "page-hero__back");
        builder.AddAttribute(2, "href", "/stories/" + Slug);
        builder.AddAttribute(3, "data-testid", "insights-back");
        builder.AddContent(4, "← ");
        builder.AddContent(5, L["StoryInsights_BackToStory"].Value);
        builder.CloseElement();
    }

    /// <summary>
    /// The caller supplies the outer sequence number, and the region isolates the fixed inner
    /// numbers 0 to 4, so this helper can be called from different branches.
    /// </summary>
    private void RenderMessageSection(RenderTreeBuilder builder, int sequence, string cssClass, string key)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "class", cssClass);
        builder.AddContent(4, L[key].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderPerformance(RenderTreeBuilder builder, AnalyticsAuthorStoryInsightDto insight)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.AddAttribute(2, "aria-labelledby", "performance-heading");

        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "id", "performance-heading");
        builder.AddAttribute(5, "class", "os-page__section-heading");
        builder.AddContent(6, L["StoryInsights_Performance"].Value);
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "story-insights__tiles-grid");
        // Each tile receives its own outer sequence number from 9 to 15 and is wrapped in a region
        // by RenderTile.
        RenderTile(builder, 9, null, "StoryInsights_TileViews",
            insight.Views.ToString("N0"), "StoryInsights_TileViewsSub");
        RenderTile(builder, 10, null, "StoryInsights_TileUniqueReaders",
            insight.UniqueReaders.ToString("N0"), "StoryInsights_TileUniqueReadersSub");
        RenderTile(builder, 11, null, "StoryInsights_TileDwell",
            FormatDwell(insight.DwellMs), "StoryInsights_TileDwellSub");
        RenderTile(builder, 12, null, "StoryInsights_TileFinishes",
            insight.Finishes.ToString("N0"), "StoryInsights_TileFinishesSub");
        RenderTile(builder, 13, null, "StoryInsights_TileFinishRate",
            (insight.FinishRate * 100d).ToString("F1") + "%", "StoryInsights_TileFinishRateSub");
        RenderTile(builder, 14, "story-insights-earnings-tile", "StoryInsights_TileEarnings",
            FormatEur(_allTimeEarningsCents), "StoryInsights_TileEarningsSub",
            _allTimeUnpricedCount > 0 ? RenderUnpriced : null);
        RenderTile(builder, 15, "story-insights-premium-tile", "StoryInsights_TilePremium",
            FormatEur(_allTimePremiumCents), "StoryInsights_TilePremiumSub");
        builder.CloseElement();

        builder.OpenElement(16, "p");
        builder.AddAttribute(17, "class", "story-insights__premium-note");
        builder.AddAttribute(18, "data-testid", "story-insights-premium-note");
        // The localized value is emitted as raw HTML, so the resource string's markup is rendered
        // rather than escaped.
        builder.AddContent(19, new MarkupString(L["StoryInsights_PremiumKAnonNoteHtml"].Value));
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderTile(RenderTreeBuilder builder, int sequence, string? testId, string labelKey, string value, string subKey, RenderFragment? extra = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "story-insights__tile");
        // The data-testid attribute is added only for tiles that pass an id; the others get no
        // such attribute.
        if (testId != null)
        {
            builder.AddAttribute(2, "data-testid", testId);
        }

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "story-insights__tile-label");
        builder.AddContent(5, L[labelKey].Value);
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "story-insights__tile-value");
        builder.AddContent(8, value);
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "story-insights__tile-sub");
        builder.AddContent(11, L[subKey].Value);
        builder.CloseElement();

        // A null extra fragment adds nothing, so tiles without extra content end after the
        // sub-label.
        builder.AddContent(12, extra);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderUnpriced(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "story-insights__tile-sub");
        builder.AddAttribute(2, "data-testid", "story-insights-unpriced");
        builder.AddAttribute(3, "title", L["Earnings_UnpricedImpressionsTitle"].Value);
        // The count is passed as a format argument to the localizer, which fills it into the
        // resource string.
        builder.AddContent(4, L["Earnings_UnpricedImpressions", _allTimeUnpricedCount].Value);
        builder.CloseElement();
    }

    private void RenderMonthly(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.AddAttribute(2, "aria-labelledby", "monthly-heading");

        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "id", "monthly-heading");
        builder.AddAttribute(5, "class", "os-page__section-heading");
        builder.AddContent(6, L["StoryInsights_MonthlyEarnings"].Value);
        builder.CloseElement();

        builder.OpenElement(7, "p");
        builder.AddAttribute(8, "class", "story-insights__caption");
        builder.AddContent(9, L["StoryInsights_MonthlyEarningsCaption"].Value);
        builder.CloseElement();

        // The caption is rendered before this check, so an empty table still keeps its heading and
        // explanation.
        if (_monthlyEarnings.Count == 0)
        {
            builder.OpenElement(10, "p");
            builder.AddAttribute(11, "class", "story-insights__empty");
            builder.AddContent(12, L["StoryInsights_MonthlyEmpty"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "story-insights__table-wrap");
            builder.OpenElement(15, "table");
            builder.AddAttribute(16, "class", "story-insights__table");
            builder.AddAttribute(17, "data-testid", "story-insights-monthly-table");

            builder.OpenElement(18, "thead");
            builder.OpenElement(19, "tr");
            builder.OpenElement(20, "th");
            builder.AddContent(21, L["StoryInsights_TablePeriod"].Value);
            builder.CloseElement();
            builder.OpenElement(22, "th");
            builder.AddContent(23, L["StoryInsights_TableEarnings"].Value);
            builder.CloseElement();
            builder.OpenElement(24, "th");
            builder.AddContent(25, L["StoryInsights_TablePremium"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(26, "tbody");
            // Shows at most the first twelve entries in the order the API returned them; later
            // ones are not rendered.
            foreach (var month in _monthlyEarnings.Take(12))
            {
                builder.OpenElement(27, "tr");
                builder.AddAttribute(28, "data-testid", "story-insights-monthly-row");

                builder.OpenElement(29, "td");
                // Zero-padded year and month; year 2024 and month 3 give 2024-03.
                builder.AddContent(30, $"{month.Year:D4}-{month.Month:D2}");
                builder.CloseElement();

                builder.OpenElement(31, "td");
                builder.AddContent(32, FormatEur(month.EstimatedAdNetEurCents));
                builder.CloseElement();

                builder.OpenElement(33, "td");
                // Looks up Premium by the same (year, month) key; months with no Premium line for
                // this story show a dash instead of €0.00.
                builder.AddContent(34, _premiumByMonth.TryGetValue((month.Year, month.Month), out var premiumCents)
                    ? FormatEur(premiumCents)
                    : "—");
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(35, "p");
        builder.AddAttribute(36, "class", "story-insights__footnote");
        builder.AddContent(37, new MarkupString(L["StoryInsights_FootnoteHtml"].Value));
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// A non-author is short-circuited without firing the analytics or revenue-share loads.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Every field is reset first, so navigating from one slug to another never shows the
        // previous story's data or access result.
        _authorizationChecked = false;
        _isAllowed = false;
        _storyTitle = null;
        _storyInsight = null;
        _monthlyEarnings = new();
        _premiumByMonth.Clear();
        _allTimeEarningsCents = 0;
        _allTimeUnpricedCount = 0;
        _allTimePremiumCents = 0;
        _loading = true;
        // Forces a render of the reset state, so only the page title is visible while the loads
        // run.
        StateHasChanged();

        // Captures the slug so it can be compared after the await.
        var slug = Slug;
        var story = await Api.GetStoryBySlugAsync(slug);
        // If Slug changed during the lookup, this call's result belongs to an older route and is
        // discarded; the call started for the new slug fills the fields.
        if (!string.Equals(slug, Slug, StringComparison.Ordinal))
        {
            return;
        }

        // The author is fetched only when the story exists; a null author yields a null user id,
        // so only Admin or Developer roles pass.
        if (story != null && IsStoryOwnerOrStaff((await Api.GetAuthorAsync(story.AuthorId))?.UserId))
        {
            _isAllowed = true;
            _storyTitle = story.Title;

            // All four requests are started before any await so they run concurrently;
            // Task.WhenAll then waits for all of them, and the later awaits just read finished
            // results.
            var insightsTask = Api.GetAuthorInsightsAsync(story.AuthorId);
            var earningsTask = Api.GetAuthorStoryEarningsAsync(story.AuthorId);
            var monthlyTask = Api.GetStoryMonthlyEarningsAsync(story.AuthorId, story.Id);
            var premiumTask = Api.GetStoryPremiumSplitAsync(story.AuthorId);
            await Task.WhenAll(insightsTask, earningsTask, monthlyTask, premiumTask);

            // The insights call returns entries for the author's stories, so this story's entry is
            // picked out by StoryId.
            _storyInsight = (await insightsTask)
                .FirstOrDefault(i => i.StoryId == story.Id);

            var storyEarnings = (await earningsTask)
                .FirstOrDefault(e => e.StoryId == story.Id);
            if (storyEarnings is not null)
            {
                _allTimeEarningsCents = storyEarnings.EstimatedAdNetEurCents;
                _allTimeUnpricedCount = storyEarnings.UnpricedImpressionCount;
            }

            // Copied into a list so RenderMonthly can check Count and iterate it more than once.
            _monthlyEarnings = (await monthlyTask).ToList();

            // Per-month Premium attribution, scoped to the current story by RootStoryId. A failed
            // premium read (null) leaves the premium tile at zero and the column at dashes.
            var premiumDto = await premiumTask;
            // The all-time premium tile and the monthly column both sum only the lines whose
            // RootStoryId is this story; the author's other stories and the remainder are left out.
            foreach (var month in premiumDto?.Months ?? [])
            {
                // Several lines in one month add up; for example, 150 and 250 cents in 2024-03
                // give 400 for that key.
                foreach (var line in month.Stories.Where(s => s.RootStoryId == story.Id))
                {
                    // Tuple keys compare by value, so repeated lines in the same month hit the
                    // same dictionary entry.
                    var key = (month.Year, month.Month);
                    _premiumByMonth[key] = _premiumByMonth.GetValueOrDefault(key) + line.PremiumEurCents;
                    _allTimePremiumCents += line.PremiumEurCents;
                }
            }
        }

        // Set on both the allowed and the denied path, but not on the early return for a stale
        // slug.
        _authorizationChecked = true;
        _loading = false;
    }

    private bool IsStoryOwnerOrStaff(string? authorUserId)
    {
        // Anonymous users, or logged-in users with no user object, are denied before roles are
        // checked.
        if (!AuthState.IsLoggedIn || AuthState.CurrentUser == null)
        {
            return false;
        }

        // Role names are matched case-sensitively; a user with either Admin or Developer sees any
        // story's insights.
        var roles = AuthState.CurrentUser.Roles;
        if (roles != null &&
            (roles.Contains("Admin", StringComparer.Ordinal) ||
             roles.Contains("Developer", StringComparer.Ordinal)))
        {
            return true;
        }

        // Otherwise the user must be the story's author: the author's UserId must equal the
        // current user's Sub, compared ordinally.
        return authorUserId != null &&
               string.Equals(authorUserId, AuthState.CurrentUser.Sub, StringComparison.Ordinal);
    }

    /// <summary>
    /// Integer division truncates into a single unit: 59_999 ms gives 59s, 90_000 ms gives 1m, and
    /// 7_200_000 ms gives 2h.
    /// </summary>
    private static string FormatDwell(long ms)
    {
        if (ms < 60_000)
        {
            return $"{ms / 1000}s";
        }

        if (ms < 3_600_000)
        {
            return $"{ms / 60_000}m";
        }

        return $"{ms / 3_600_000}h";
    }

    /// <summary>
    /// Formats an amount of integer euro cents as an en-US currency string with <c>$</c>
    /// substituted by <c>€</c> (<c>€12.50</c>), independent of the UI culture.
    /// </summary>
    private static string FormatEur(long cents) =>
        ((decimal)cents / 100m).ToString("C", CultureInfo.GetCultureInfo("en-US")).Replace("$", "€");
}
