using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.BabyLoveGrowth;
using GarreLor.Domain.Entities;
using GarreLor.Domain.Entities.Social;
using GarreLor.Shared.DTOs.BabyLoveGrowth;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// The BabyLoveGrowth dispatch review queue: an operator-facing index of
/// BLG articles, each with its composite guardrail badge, drilling into a per-article
/// review page — metadata, findings, override, a <c>sandbox</c>ed <c>srcdoc</c>
/// preview, and the approve/reject decision. Gated by the central
/// <c>Platform.Staff</c> policy.
/// </summary>
/// <remarks>
/// <para>
/// Confidentiality: the client renders FETCHED data only. On a decision the
/// client SENDS the <see cref="BlgArticleDetailDto.ContentHash"/> it approved so the
/// server can refuse a mismatch (no silent overwrite). The preview reads the
/// STORED <c>ContentHtml</c> — the client never re-derives it. The unresolved
/// blocking findings that gate Approve are the fetched blocking findings with
/// neither a recorded override nor a flag suppression.
/// </para>
/// <para>
/// The decision drives the REAL <c>BlgDispatchService.Decide</c> through the API
/// client — the screen never writes the DTO's decision fields directly. A decision
/// the server refuses surfaces as a coaching message and the detail is re-fetched.
/// </para>
/// <para>
/// Error, unknown and loading states are routed to real coaching copy — never a
/// silent blank (lessons 5 and 34). The copy lives in the App.Shared resource bundle.
/// </para>
/// </remarks>
[Route("/management/blg-articles")]
public partial class BlgArticles : ComponentBase, IDisposable
{
    /// <summary>
    /// The same size goes to the server request and to the page arithmetic. If the two differed,
    /// TotalPages and HasNextPage would disagree with the rows returned.
    /// </summary>
    private const int PageSize = 25;

    /// <summary>Every lifecycle status, for the filter dropdown.</summary>
    private static readonly BlgArticleStatus[] StatusOptions =
        Enum.GetValues<BlgArticleStatus>();

    private List<BlgArticleSummaryDto> _rows = new();
    private bool _loading = true;
    private int _total;
    private int _page;
    private bool _listLoadFailed;
    private string? _errorMessage;
    private string _statusFilter = string.Empty;
    private string _languageFilter = string.Empty;

    // Selected-article detail.
    private long? _selectedId;
    private BlgArticleDetailDto? _detail;
    private bool _detailLoading;
    private bool _detailLoadFailed;

    // True when the detail endpoint returned no article for the id because it
    // exists but is not reviewable here — distinct from a load failure.
    private bool _detailNotStaged;
    private bool _busy;

    // True while a Publish call is in flight, so a double-click cannot fire two
    // concurrent publishes of the same article.
    private bool _publishBusy;

    // Republish: `_republishBusy` while the call is in flight;
    // `_republishMessage` carries the non-headline outcomes (ContentChanged /
    // Postnomic); `_republishSucceeded` configures an accessible success status.
    // The headline `NotFound` message reuses `_errorMessage`.
    private bool _republishBusy;
    private string? _republishMessage;
    private bool _republishSucceeded;

    // Operator Translation reattach/retry: `_translationBusy` while the
    // POST /translation is in flight; `_translationMessage` carries its non-headline
    // failure messages; the closed-door `NotFound` message routes through
    // `_errorMessage` (it reflects the queue row being absent / non-Published).
    private bool _translationBusy;
    private string? _translationMessage;

    // The global auto-publish flag (GET/PUT /blg-articles/auto-publish). `null`
    // = UNKNOWN (load failed / not yet loaded) — rendered as an explicit unknown
    // state, never a silent "off".
    private bool? _autoPublishEnabled;
    private bool _autoPublishLoading = true;

    // Suppression overrides (GET/PUT /blg-articles/override-flags). `null`
    // list = unknown (not yet loaded / load failed), rendered as an explicit
    // unavailable message, never a silent default. `_overrideFlagsBusy` guards
    // a double-click while a PUT is in flight.
    private List<BlgOverrideFlagDto>? _overrideFlags;
    private bool _overrideFlagsLoading;
    private bool _overrideFlagsBusy;
    private string? _overrideFlagsError;

    // When the host reports Preview, the screen renders the toggle disabled with an
    // explicit hint rather than a placebo "saved" write.
    private bool _autoPublishIsPreview;
    private bool _autoPublishBusy;
    private string? _autoPublishError;

    // Social-auto-post flag (GET/PUT /blg-articles/social-auto-post) — a
    // parallel surface to auto-publish. `null` = UNKNOWN (load failed / not yet
    // loaded), an explicit state never a silent "off".
    private bool? _socialAutoPostEnabled;
    private bool _socialAutoPostLoading = true;
    private bool _socialAutoPostIsPreview;
    private bool _socialAutoPostBusy;
    private string? _socialAutoPostError;

    // The center-modal override dialog (NOT MudDialog).
    private ElementReference _overrideDialog;
    private string _overrideCode = string.Empty;
    private string _overrideReason = string.Empty;
    private bool _overrideBusy;
    private string? _overrideError;

    // True once the first-render load has started, so a post-render navigation
    // (query-parameter change) re-selects the detail pane without firing a
    // second full list load.
    private bool _initialLoadDone;

    // Per-draft inline error state (keyed by `BlgSocialShareDraftDto.Id`),
    // so a failed save/approve/dismiss on one focus card's draft surfaces
    // immediately without dirtying sibling drafts' state.
    private readonly Dictionary<int, string> _socialDraftErrors = new();

    // True while ANY focus-card social-share-draft write is in flight
    // (save / approve / dismiss), so the screen guards double-clicks.
    private bool _socialDraftBusy;

    // The id of the draft currently awaiting two-step Approve confirmation, or
    // null when no confirmation is in flight.
    private int? _socialDraftConfirmingApproveId;

    /// <summary>
    /// The selected article's <c>ExternalId</c>, deep-linkable as
    /// <c>?externalId=N</c> from the core panel's review-queue card. Null for a
    /// plain visit (nothing selected). Supplied by the router's query string.
    /// </summary>
    [Parameter, SupplyParameterFromQuery(Name = "externalId")]
    public long? ExternalId { get; set; }

    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private IStringLocalizer<BlgArticlesResource> L { get; set; } = default!;

    /// <summary>
    /// There is always at least one page, so an empty list reads "1 of 1". For example, a total of
    /// 51 with 25 per page gives ceil(2.04) = 3 pages.
    /// </summary>
    private int TotalPages => Math.Max(1, (int)Math.Ceiling(_total / (double)PageSize));

    // True if another page exists AFTER the current one, derived from the
    // server's Total.
    private bool HasNextPage => ((_page + 1) * PageSize) < _total;

    // A sign-in that completes after the first render re-renders the page, so OnAfterRenderAsync
    // starts the initial load then.
    protected override void OnInitialized() => AuthState.OnAuthChanged += HandleAuthChanged;

    private void HandleAuthChanged() => _ = InvokeAsync(StateHasChanged);

    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    // A deep-link landing with ?externalId=N runs the list load and the detail load
    // one AFTER the other: OnAfterRenderAsync loads the LIST and the flags on the
    // first signed-in render, then the detail; OnParametersSetAsync handles a changed
    // ExternalId on the same instance (detail only). Both gate on _initialLoadDone
    // so a post-render navigation re-selects the detail pane without firing a
    // repeat full list load.
    /// <summary>
    /// Runs <see cref="LoadListAsync"/>, <see cref="LoadAutoPublishFlagAsync"/>,
    /// <see cref="LoadSocialAutoPostFlagAsync"/> and
    /// <see cref="LoadOverrideFlagsAsync"/> sequentially, then (for a deep-link
    /// landing) the detail.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Deferred to the first render so it never blocks prerender (lesson 4).
        // Each load awaits the PREVIOUS one so a deep-link landing never floods
        // the API.
        if (AuthState.IsLoggedIn && !_initialLoadDone)
        {
            // This is set before the first await so a render during the loads cannot start a
            // second initial load.
            _initialLoadDone = true;
            _ = AuthState.IsLoggedIn;
            await LoadListAsync();
            await LoadAutoPublishFlagAsync();
            await LoadSocialAutoPostFlagAsync();
            await LoadOverrideFlagsAsync();
            if (ExternalId is { } externalId)
            {
                // Sequential, NOT concurrent with LoadListAsync.
                _ = AuthState.IsLoggedIn;
                await LoadDetailAsync(externalId);
            }
        }
    }

    /// <summary>
    /// A re-select on the SAME component instance — the router reuses this page
    /// for a post-render <c>?externalId=N</c> change (e.g. panel → panel) — loads
    /// only the detail. Gated to <c>_initialLoadDone</c> (first-instance visits are
    /// routed through <see cref="OnAfterRenderAsync"/> above, not here).
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Comparing against _selectedId skips reloading the article already shown. After a
        // successful decision clears _selectedId, the same query value would load that article
        // again on the next parameter set.
        if (_initialLoadDone && ExternalId is { } externalId
            && externalId != _selectedId)
        {
            _ = AuthState.IsLoggedIn;
            await LoadDetailAsync(externalId);
        }
    }

    private async Task LoadListAsync()
    {
        _ = AuthState.IsLoggedIn;
        _loading = true;
        _errorMessage = null;
        _listLoadFailed = false;
        StateHasChanged();

        var status = ParseStatus(_statusFilter);
        // The language filter is trimmed, and whitespace-only input sends no filter at all.
        var language = string.IsNullOrWhiteSpace(_languageFilter) ? null : _languageFilter.Trim();
        var page = await Api.GetBlgArticlesAsync(status, language, _page, PageSize);
        // A null page means the request failed. The rows are emptied and _listLoadFailed hides
        // both the empty message and the pager.
        if (page is null)
        {
            _errorMessage = L["Error_ListLoadFailed"];
            _listLoadFailed = true;
            _rows = new List<BlgArticleSummaryDto>();
            _total = 0;
        }
        else
        {
            _rows = page.Rows.ToList();
            _total = page.Total;
        }
        _loading = false;
        StateHasChanged();
    }

    private async Task LoadAutoPublishFlagAsync()
    {
        _ = AuthState.IsLoggedIn;
        _autoPublishLoading = true;
        StateHasChanged();

        var flag = await Api.GetBlgAutoPublishFlagAsync();
        // A failed load gives null here, which renders as unknown rather than off. IsPreview then
        // falls back to false.
        _autoPublishEnabled = flag?.Enabled;
        // `IsPreview` renders the control disabled with an explicit hint rather
        // than offering a placebo "saved" write.
        _autoPublishIsPreview = flag?.IsPreview ?? false;
        _autoPublishLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Flips the global auto-publish flag via its PUT mutator. The screen issues an
    /// EXPLICIT <c>true</c>/<c>false</c> for whichever segment was clicked — it does
    /// not send a generic "toggle" verb. On a real failure the cached state is LEFT
    /// UNCHANGED and an inline message is surfaced — a confidential surface never
    /// paints a half-applied state.
    /// </summary>
    private async Task SetAutoPublishAsync(bool desired)
    {
        _ = AuthState.IsLoggedIn;
        _autoPublishBusy = true;
        _autoPublishError = null;
        StateHasChanged();

        var result = await Api.SetBlgAutoPublishFlagAsync(desired);
        _autoPublishBusy = false;
        if (result is null)
        {
            _autoPublishError = L["AutoPublish_Error"];
            StateHasChanged();
            return;
        }
        // Only Enabled is taken from the write result. The IsPreview value from the last load
        // stays in effect.
        _autoPublishEnabled = result.Enabled;
        StateHasChanged();
    }

    /// <summary>
    /// Loads the global social-auto-post flag — same load/cache/explicit-
    /// unknown pattern as <see cref="LoadAutoPublishFlagAsync"/>, never a silent off.
    /// </summary>
    private async Task LoadSocialAutoPostFlagAsync()
    {
        _ = AuthState.IsLoggedIn;
        _socialAutoPostLoading = true;
        StateHasChanged();

        var flag = await Api.GetSocialAutoPostFlagAsync();
        _socialAutoPostEnabled = flag?.Enabled;
        _socialAutoPostIsPreview = flag?.IsPreview ?? false;
        _socialAutoPostLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Flips the global social-auto-post flag — same explicit-<c>true</c>/
    /// <c>false</c> two-segment control, disabled-when-Preview, inline-error-on-
    /// failure-with-cached-state-unchanged discipline as
    /// <see cref="SetAutoPublishAsync"/>.
    /// </summary>
    private async Task SetSocialAutoPostAsync(bool desired)
    {
        _ = AuthState.IsLoggedIn;
        _socialAutoPostBusy = true;
        _socialAutoPostError = null;
        StateHasChanged();

        var result = await Api.SetSocialAutoPostFlagAsync(desired);
        _socialAutoPostBusy = false;
        if (result is null)
        {
            _socialAutoPostError = L["SocialAutoPost_Error"];
            StateHasChanged();
            return;
        }
        // The same rule applies here: only Enabled is updated from the result, and the preview
        // state comes from the last load.
        _socialAutoPostEnabled = result.Enabled;
        StateHasChanged();
    }

    /// <summary>
    /// Maps a known suppression code to its localized operator-facing description
    /// line. An unrecognized code renders the raw code rather than a
    /// dead-end message.
    /// </summary>
    private string SuppressionDescription(string code) => code switch
    {
        "earnings_figure" => L["Suppression_Desc_earnings_figure"],
        "invented_testimonial" => L["Suppression_Desc_invented_testimonial"],
        "scale_claim" => L["Suppression_Desc_scale_claim"],
        "language_prefix" => L["Suppression_Desc_language_prefix"],
        "escaped_html" => L["Suppression_Desc_escaped_html"],
        "h1_in_body" => L["Suppression_Desc_h1_in_body"],
        "duplicate_cover" => L["Suppression_Desc_duplicate_cover"],
        _ => code,
    };

    private async Task LoadOverrideFlagsAsync()
    {
        _ = AuthState.IsLoggedIn;
        _overrideFlagsLoading = true;
        StateHasChanged();

        var result = await Api.GetBlgOverrideFlagsAsync();
        // A null result leaves the list null, which the markup renders as the load-failed message
        // rather than an empty list.
        _overrideFlags = result?.Flags.ToList();
        _overrideFlagsLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Flips one suppression code's flag via its PUT mutator — the same explicit
    /// <c>true</c>/<c>false</c>, disabled-when-Preview, inline-error-on-failure
    /// discipline as <see cref="SetAutoPublishAsync"/>, but scoped to one
    /// <see cref="BlgOverrideFlagDto"/> row rather than the single global pair — a
    /// failure leaves that code's cached state unchanged.
    /// </summary>
    private async Task SetOverrideFlagAsync(string code, bool desired)
    {
        _ = AuthState.IsLoggedIn;
        _overrideFlagsBusy = true;
        _overrideFlagsError = null;
        StateHasChanged();

        var result = await Api.SetBlgOverrideFlagAsync(code, desired);
        _overrideFlagsBusy = false;
        // A null cached list means the flags were never loaded. This path reports the write as
        // failed and stores nothing locally.
        if (result is null || _overrideFlags is null)
        {
            _overrideFlagsError = L["Suppressions_Error"];
            StateHasChanged();
            return;
        }
        // If the server returns a code that is not in the cached list, it is not added. The list
        // only changes for rows already shown.
        var index = _overrideFlags.FindIndex(f => f.Code == code);
        if (index >= 0)
        {
            _overrideFlags[index] = result;
        }
        // FlagSuppressedCodes is recomputed server-side per-fetch, so
        // re-select the open detail (if any) rather than leaving the per-card
        // column stale until the operator manually picks another row.
        if (_detail is not null)
        {
            // Reselecting clears _errorMessage and the republish feedback, as SelectArticleAsync
            // does for any selection.
            await SelectArticleAsync(_detail.ExternalId);
        }
        StateHasChanged();
    }

    /// <summary>
    /// Enum.TryParse is case-sensitive here and also accepts numeric text. An empty or unparsable
    /// value means no status filter, so all statuses are returned.
    /// </summary>
    private static BlgArticleStatus? ParseStatus(string value) =>
        string.IsNullOrWhiteSpace(value)
        || !Enum.TryParse<BlgArticleStatus>(value, out var parsed)
            ? null
            : parsed;

    private async Task OnStatusFilterChanged(ChangeEventArgs e)
    {
        _statusFilter = e.Value?.ToString() ?? string.Empty;
        await ApplyFiltersAsync();
    }

    /// <summary>
    /// Resets to page 0 and reloads — every filter change starts from page one
    /// rather than carrying the old (possibly now out-of-range) page index.
    /// </summary>
    private async Task ApplyFiltersAsync()
    {
        _page = 0;
        await LoadListAsync();
    }

    private async Task ChangePageAsync(int page)
    {
        // Only the lower bound is checked here. The upper bound depends on the Next button being
        // disabled when HasNextPage is false.
        if (page < 0)
        {
            return;
        }
        _page = page;
        await LoadListAsync();
    }

    private async Task SelectArticleAsync(long externalId)
    {
        _ = AuthState.IsLoggedIn;
        _errorMessage = null;
        _republishMessage = null;
        _republishSucceeded = false;
        await LoadDetailAsync(externalId);
    }

    private async Task LoadDetailAsync(long externalId)
    {
        _selectedId = externalId;
        _detailLoading = true;
        _detailLoadFailed = false;
        _detailNotStaged = false;
        _detail = null;
        StateHasChanged();

        var result = await Api.GetBlgArticleAsync(externalId);
        // The fetched object replaces the old one, so any unsaved draft intro edits in the
        // textarea are discarded on every reload.
        _detail = result.Article;
        // Only the NotStaged and LoadFailed outcomes set flags. Any other outcome with a null
        // Article still renders the load-failure message, because the markup treats a null detail
        // as a failure.
        _detailNotStaged = result.Outcome == BlgArticleDetailOutcome.NotStaged;
        _detailLoadFailed = result.Outcome == BlgArticleDetailOutcome.LoadFailed;
        _detailLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// The unresolved-blocking-finding codes that gate Approve: blocking findings
    /// with neither a recorded operator override nor a flag suppression, computed
    /// from the fetched detail.
    /// </summary>
    private static List<string> UnresolvedBlockingCodes(BlgArticleDetailDto detail)
    {
        // Any recorded override for a code clears every blocking finding with that code, however
        // many overrides exist. For example, two "scale_claim" findings and one override leave
        // neither unresolved.
        var overriddenCodes = detail.GuardrailOverrides.Select(o => o.Code).ToHashSet();
        // The suppressed set uses ordinal comparison, so a code differing only in case still
        // counts as unresolved.
        var suppressed = detail.FlagSuppressedCodes.ToHashSet(StringComparer.Ordinal);
        // Duplicate blocking findings with the same unresolved code are kept, so the
        // blocked-reason line can list a code twice.
        return detail.GuardrailFindings
            .Where(f => f.Severity == GuardrailSeverity.Blocking
                && !overriddenCodes.Contains(f.Code)
                && !suppressed.Contains(f.Code))
            .Select(f => f.Code)
            .ToList();
    }

    /// <summary>
    /// Approves (<paramref name="approved"/> = true) or rejects the selected article
    /// through the REAL <c>BlgDispatchService.Decide</c> — never a DTO field write.
    /// On success the article has left the review queue, so it is deselected and the
    /// list re-fetched. On a failure the detail is re-fetched so the badge and
    /// findings reflect the CURRENT state, and a coaching message says why.
    /// </summary>
    private async Task DecideAsync(bool approved)
    {
        if (_detail is null)
        {
            return;
        }
        _ = AuthState.IsLoggedIn;
        // The id is captured before the await, so the reloads after the call target this article
        // even though _detail is replaced meanwhile.
        var selected = _detail.ExternalId;
        _busy = true;
        _errorMessage = null;
        StateHasChanged();

        // Send the hash the operator as reviewed so the server can prove the body
        // was not exchanged after inspection. Rejections do not carry it.
        var contentHash = approved ? _detail.ContentHash : null;
        var outcome = await Api.DecideBlgArticleAsync(selected, approved, contentHash);
        _busy = false;

        // The error message is set before the detail reload. LoadDetailAsync does not clear
        // _errorMessage, so the message stays visible next to the refreshed findings.
        if (outcome != BlgArticleDecisionOutcome.Success)
        {
            _errorMessage = DecisionErrorMessage(approved, outcome);
            StateHasChanged();
            // The refreshed detail recomputes the unresolved codes, so Approve's disabled state
            // matches the server's view after a refusal.
            await LoadDetailAsync(selected);
            return;
        }

        // Decided — the row left the queue. Clear the selection and refresh.
        _selectedId = null;
        _detail = null;
        await LoadListAsync();
    }

    private string DecisionErrorMessage(bool approved, BlgArticleDecisionOutcome outcome) => outcome switch
    {
        BlgArticleDecisionOutcome.ReviewedContentStale =>
            L["Error_DecisionFailed_ContentChanged"],
        // Decided from the typed outcome, NOT a string match against the server's
        // message body, so distinct guidance survives a wording-only server edit.
        BlgArticleDecisionOutcome.AlreadyPublished =>
            L["Error_DecisionFailed_AlreadyPublished"],
        BlgArticleDecisionOutcome.PublishInProgress =>
            L["Error_DecisionFailed_PublishInProgress"],
        BlgArticleDecisionOutcome.BlockingFindingUnresolved =>
            L["Error_DecisionFailed_BlockingFinding"],
        _ => approved ? L["Error_ApproveFailed"] : L["Error_RejectFailed"],
    };

    /// <summary>
    /// Publishes the selected approved article through the REAL publish endpoint —
    /// never a DTO field write. On success the detail is re-fetched (status now
    /// <see cref="BlgArticleStatus.Published"/> with a non-null
    /// <see cref="BlgArticleDetailDto.PublishedUrl"/>) and the published-link
    /// section appears. On a failure the detail is re-fetched (so the badge
    /// reflects the CURRENT state, e.g. <c>Publishing</c> after an
    /// <see cref="BlgArticlePublishOutcome.PublishInProgress"/> lost race) and a
    /// coaching message says why.
    /// </summary>
    private async Task PublishAsync()
    {
        if (_detail is null)
        {
            return;
        }
        // This guards against a second click arriving before the disabled state renders, so only
        // one publish per article is ever in flight from this screen.
        if (_publishBusy)
        {
            return;
        }
        _ = AuthState.IsLoggedIn;
        var selected = _detail.ExternalId;
        _publishBusy = true;
        _errorMessage = null;
        StateHasChanged();

        var result = await Api.PublishBlgArticleAsync(selected);
        _publishBusy = false;

        if (result.Outcome != BlgArticlePublishOutcome.Published)
        {
            _errorMessage = PublishErrorMessage(result.Outcome, result.FailureReason);
            StateHasChanged();
            await LoadDetailAsync(selected);
            return;
        }

        // The list is reloaded after success because the row's status has changed. That reload
        // clears _errorMessage, so this order shows no stale message.
        await LoadDetailAsync(selected);
        await LoadListAsync();
    }

    /// <summary>
    /// Maps a publish outcome to its coaching message, appending the server's
    /// structured failure reason (when present) so the operator sees WHY a
    /// featured image could not be copied in or a translation step could not
    /// complete, not just that it failed.
    /// </summary>
    private string PublishErrorMessage(BlgArticlePublishOutcome outcome, string failureReason)
    {
        // The fallback text only appears in the branches that interpolate a reason. The other
        // outcomes ignore it.
        var detail = string.IsNullOrWhiteSpace(failureReason)
            ? L["Error_PublishFailed_UnknownReason"].Value
            : failureReason;

        return outcome switch
        {
            BlgArticlePublishOutcome.NotFound => L["Error_PublishFailed_NotFound"],
            BlgArticlePublishOutcome.ContentChangedSinceReview => L["Error_PublishFailed_ContentChanged"],
            BlgArticlePublishOutcome.AlreadyPublished => L["Error_PublishFailed_AlreadyPublished"],
            BlgArticlePublishOutcome.PublishInProgress => L["Error_PublishFailed_InProgress"],
            BlgArticlePublishOutcome.NotApproved => L["Error_PublishFailed_NotApproved"],
            BlgArticlePublishOutcome.PublisherNotConfigured => L["Error_PublishFailed_NotConfigured"],
            BlgArticlePublishOutcome.ImageIngestFailed =>
                L["Error_PublishFailed_ImageIngest", detail],
            BlgArticlePublishOutcome.PublishFailed =>
                L["Error_PublishFailed_Postnomic", detail],
            BlgArticlePublishOutcome.TranslationFailed =>
                L["Error_PublishFailed_Translation", detail],
            // The pre-publish guardrail gate blocked this article — the
            // localized copy carries the server's reason, mirroring the
            // translation-specific branch above.
            BlgArticlePublishOutcome.TranslationGuardrailBlocked =>
                L["Error_PublishFailed_GuardrailBlocked", detail],
            _ => L["Error_PublishFailed"],
        };
    }

    /// <summary>
    /// Refreshes the already-published canonical article through the REAL
    /// republish endpoint, then re-fetches the detail. The
    /// error-feedback/disable-while-busy shape mirrors
    /// <see cref="PublishAsync"/>.
    /// </summary>
    private async Task RepublishAsync()
    {
        _ = AuthState.IsLoggedIn;
        if (_detail is null)
        {
            return;
        }
        var selected = _detail.ExternalId;
        _republishBusy = true;
        _republishMessage = null;
        _republishSucceeded = false;
        _errorMessage = null;
        StateHasChanged();

        var result = await Api.RepublishBlgArticleAsync(selected);
        _republishBusy = false;

        // A refreshed article still falls through to the detail reload below, so the success
        // status shows beside the re-fetched state.
        if (result.Outcome == BlgArticleRepublishOutcome.Republished)
        {
            _republishSucceeded = true;
        }
        else
        {
            var message = RepublishErrorMessage(result.Outcome, result.FailureReason);
            // ONE headline/feedback surface: NotFound rides the existing _errorMessage
            // headline loud at the top of the page; the other outcomes ride the
            // republish section's own non-headline feedback slot.
            if (result.Outcome == BlgArticleRepublishOutcome.NotFound)
            {
                // Only NotFound goes to the page headline. Every other failure stays in the
                // republish section's own slot.
                _errorMessage = message;
            }
            else
            {
                _republishMessage = message;
            }
        }

        StateHasChanged();
        await LoadDetailAsync(selected);
    }

    /// <summary>
    /// Maps a republish outcome to its coaching message (NotFound split
    /// to NotPublished/NoPost when the read-back was wired), appending the
    /// server's structured failure reason (when present) so the operator sees
    /// WHY a translation step could not complete, not just that it failed.
    /// </summary>
    private string RepublishErrorMessage(BlgArticleRepublishOutcome outcome, string failureReason)
    {
        var detail = string.IsNullOrWhiteSpace(failureReason)
            ? L["Error_PublishFailed_UnknownReason"].Value
            : failureReason;

        return outcome switch
        {
            // `NotFound` keeps the earlier "row vanished between load and click"
            // copy — it still fires for a genuinely missing row.
            BlgArticleRepublishOutcome.NotFound =>
                L["Error_Republish_NotFound"],
            // Split: the body read-back found no rendered file at all.
            BlgArticleRepublishOutcome.NotPublished =>
                L["Error_Republish_NotPublished"],
            // Split: the row exists but carries no external post id.
            BlgArticleRepublishOutcome.NoPostnomicPost =>
                L["Error_Republish_NoPost"],
            BlgArticleRepublishOutcome.ContentChangedSinceReview =>
                L["Error_Republish_ContentChanged"],
            BlgArticleRepublishOutcome.PublisherNotConfigured =>
                L["Error_Republish_NotConfigured"],
            // Distinct copy for each step (parity with PublishErrorMessage).
            BlgArticleRepublishOutcome.ImageIngestFailed =>
                L["Error_Republish_ImageIngest", detail],
            BlgArticleRepublishOutcome.TranslationFailed =>
                L["Error_Republish_Translation", detail],
            // The pre-republish guardrail gate blocked this article — the
            // localized copy carries the server's reason, mirroring the
            // translation-specific branch above.
            BlgArticleRepublishOutcome.TranslationGuardrailBlocked =>
                L["Error_Republish_GuardrailBlocked", detail],
            BlgArticleRepublishOutcome.RepublishFailed =>
                L["Error_Republish_Postnomic", detail],
            _ => L["Error_Republish_Unknown"],
        };
    }

    /// <summary>
    /// Re-attaches or retries a Failed/absent translation leg through the REAL
    /// translation endpoint. The error-feedback/disable-while-busy
    /// shape mirrors <see cref="RepublishAsync"/> — one feedback slot per panel.
    /// </summary>
    private async Task ReattachTranslationAsync()
    {
        _ = AuthState.IsLoggedIn;
        if (_detail is null)
        {
            return;
        }
        var selected = _detail.ExternalId;
        _translationBusy = true;
        _translationMessage = null;
        _errorMessage = null;
        StateHasChanged();

        var result = await Api.ReattachBlgTranslationAsync(selected);
        _translationBusy = false;

        if (result.Outcome != BlgArticleTranslationReattachOutcome.Reattached)
        {
            var message = TranslationReattachErrorMessage(result.Outcome, result.FailureReason);
            // ONE headline surface (parity with RepublishAsync): NotFound is the
            // closed-door headline; the outcomes ride the section's own slot.
            if (result.Outcome == BlgArticleTranslationReattachOutcome.NotFound)
            {
                // NotFound is the only outcome routed to the headline. The other failures show in
                // the translation section.
                _errorMessage = message;
            }
            else
            {
                _translationMessage = message;
            }
        }

        StateHasChanged();
        await LoadDetailAsync(selected);
    }

    /// <summary>
    /// Maps a translation-reattach outcome to its coaching message, appending the
    /// server's structured failure reason (when present) so the operator sees WHY
    /// a translation step could not complete, not just that it failed.
    /// </summary>
    private string TranslationReattachErrorMessage(
        BlgArticleTranslationReattachOutcome outcome,
        string failureReason)
    {
        var detail = string.IsNullOrWhiteSpace(failureReason)
            ? L["Error_PublishFailed_UnknownReason"].Value
            : failureReason;

        return outcome switch
        {
            BlgArticleTranslationReattachOutcome.NotFound =>
                L["Error_TranslationReattach_NotFound"],
            BlgArticleTranslationReattachOutcome.NotPublished =>
                L["Error_TranslationReattach_NotPublished"],
            BlgArticleTranslationReattachOutcome.NoPostnomicPost =>
                L["Error_TranslationReattach_NoPost"],
            BlgArticleTranslationReattachOutcome.TranslationAlreadyAttached =>
                L["Error_TranslationReattach_AlreadyAttached"],
            BlgArticleTranslationReattachOutcome.ContentChangedSinceReview =>
                L["Error_TranslationReattach_ContentChanged"],
            BlgArticleTranslationReattachOutcome.PublisherNotConfigured =>
                L["Error_TranslationReattach_NotConfigured"],
            BlgArticleTranslationReattachOutcome.TranslationFailed =>
                L["Error_TranslationReattach_Translation", detail],
            BlgArticleTranslationReattachOutcome.TranslationGuardrailBlocked =>
                L["Error_TranslationReattach_GuardrailBlocked", detail],
            BlgArticleTranslationReattachOutcome.TranslationAttachFailed =>
                L["Error_TranslationReattach_AttachFailed", detail],
            _ => L["Error_TranslationReattach_Unknown"],
        };
    }

    private async Task OpenOverrideDialogAsync(string code)
    {
        _ = AuthState.IsLoggedIn;
        _overrideCode = code;
        _overrideReason = string.Empty;
        _overrideError = null;
        StateHasChanged();
        // StateHasChanged runs before the dialog opens so the cleared reason and error are already
        // rendered when it appears.
        await Js.InvokeVoidAsync("garrelorDialog.show", _overrideDialog);
    }

    private async Task CloseOverrideDialogAsync()
    {
        _ = AuthState.IsLoggedIn;
        await Js.InvokeVoidAsync("garrelorDialog.close", _overrideDialog);
        _overrideCode = string.Empty;
        _overrideReason = string.Empty;
        _overrideError = null;
        StateHasChanged();
    }

    /// <summary>
    /// Records the operator override through the REAL override endpoint — never a
    /// DTO field write.
    /// </summary>
    private async Task ConfirmOverrideAsync()
    {
        // The reason is checked before anything else, so a whitespace-only reason never reaches
        // the server. The value sent is trimmed.
        if (string.IsNullOrWhiteSpace(_overrideReason))
        {
            _overrideError = L["Error_ReasonRequired"];
            StateHasChanged();
            return;
        }
        if (_detail is null)
        {
            return;
        }
        _ = AuthState.IsLoggedIn;
        _overrideBusy = true;
        _overrideError = null;
        StateHasChanged();

        var selected = _detail.ExternalId;
        var saved = await Api.OverrideBlgFindingAsync(
            selected, _overrideCode, _overrideReason.Trim());
        _overrideBusy = false;

        // On failure the dialog stays open with its error, and the detail is not re-fetched.
        if (!saved)
        {
            _overrideError = L["Error_OverrideFailed"];
            StateHasChanged();
            return;
        }

        // The dialog closes only on success, so after a failure the typed reason stays available
        // for a retry.
        await Js.InvokeVoidAsync("garrelorDialog.close", _overrideDialog);
        _overrideCode = string.Empty;
        _overrideReason = string.Empty;
        // Re-fetch so the new override shows in the history and Approve is re-enabled.
        await SelectArticleAsync(selected);
    }

    /// <summary>
    /// An unmapped status shows its enum name, so a new status still appears in the filter list.
    /// </summary>
    private string StatusLabel(BlgArticleStatus status) => status switch
    {
        BlgArticleStatus.Received => L["Status_Received"],
        BlgArticleStatus.Approved => L["Status_Approved"],
        BlgArticleStatus.Rejected => L["Status_Rejected"],
        BlgArticleStatus.Published => L["Status_Published"],
        BlgArticleStatus.Failed => L["Status_Failed"],
        BlgArticleStatus.Publishing => L["Status_Publishing"],
        _ => status.ToString(),
    };

    /// <summary>
    /// Precedence is not evaluated, then blocking, then warning, then clean. A row with both
    /// blocking findings and warnings shows only the blocking style.
    /// </summary>
    private static string GuardrailBadgeClass(BlgArticleSummaryDto row)
    {
        if (row.NotEvaluated)
        {
            return "blg-page__badge--not-evaluated";
        }
        if (row.BlockingCount > 0)
        {
            return "blg-page__badge--blocking";
        }
        return row.WarningCount > 0 ? "blg-page__badge--warning" : "blg-page__badge--clean";
    }

    /// <summary>
    /// This uses the same precedence as GuardrailBadgeClass so the badge's text and style always
    /// agree.
    /// </summary>
    private string GuardrailBadgeText(BlgArticleSummaryDto row)
    {
        if (row.NotEvaluated)
        {
            return L["Badge_NotEvaluated"];
        }
        if (row.BlockingCount > 0)
        {
            return L["Badge_Blocking", row.BlockingCount];
        }
        return row.WarningCount > 0 ? L["Badge_Warning", row.WarningCount] : L["Badge_Clean"];
    }

    // --- Focus-card social share drafts (fetched data only) ---

    // Stable `data-testid` suffix for a network — the enum's lowercase name
    // (facebook / instagram / bluesky).
    private static string NetworkTestId(SocialNetwork network) => network.ToString().ToLowerInvariant();

    /// <summary>
    /// An unmapped network shows its enum name instead of a blank label.
    /// </summary>
    private string NetworkLabel(SocialNetwork network) => network switch
    {
        SocialNetwork.Facebook => L["SocialDrafts_Network_Facebook"],
        SocialNetwork.Instagram => L["SocialDrafts_Network_Instagram"],
        SocialNetwork.Bluesky => L["SocialDrafts_Network_Bluesky"],
        _ => network.ToString(),
    };

    private string SocialDraftStatusLabel(BlgSocialDraftStatus status) => status switch
    {
        BlgSocialDraftStatus.PendingApproval => L["SocialDrafts_Status_PendingApproval"],
        BlgSocialDraftStatus.Approved => L["SocialDrafts_Status_Approved"],
        BlgSocialDraftStatus.Posted => L["SocialDrafts_Status_Posted"],
        BlgSocialDraftStatus.Dismissed => L["SocialDrafts_Status_Dismissed"],
        BlgSocialDraftStatus.Failed => L["SocialDrafts_Status_Failed"],
        _ => status.ToString(),
    };

    /// <summary>Saves the draft's operator-editable intro.</summary>
    private async Task SaveSocialDraftIntroAsync(BlgSocialShareDraftDto draft)
    {
        _ = AuthState.IsLoggedIn;
        _socialDraftBusy = true;
        // Only this draft's previous error is cleared, so errors on sibling drafts stay visible.
        _socialDraftErrors.Remove(draft.Id);
        StateHasChanged();

        // The detail reloads even when the save fails, so the textarea returns to the stored text.
        // The per-draft error survives the reload because it is keyed by draft id.
        var saved = await Api.UpdateBlgSocialShareDraftIntroAsync(draft.Id, draft.DraftIntroText);
        _socialDraftBusy = false;
        if (!saved)
        {
            _socialDraftErrors[draft.Id] = L["SocialDrafts_Error_Save"];
        }
        StateHasChanged();
        if (_detail is not null)
        {
            await LoadDetailAsync(_detail.ExternalId);
        }
    }

    private void RequestApproveSocialDraftConfirm(int draftId)
    {
        _ = AuthState.IsLoggedIn;
        _socialDraftConfirmingApproveId = draftId;
        StateHasChanged();
    }

    private void CancelSocialDraftApproveConfirm()
    {
        _ = AuthState.IsLoggedIn;
        _socialDraftConfirmingApproveId = null;
        StateHasChanged();
    }

    /// <summary>
    /// The operator's explicit confirmation — the ONLY path on this screen that
    /// publishes a social share draft. The detail is re-fetched afterwards so the
    /// next fetch shows <see cref="BlgSocialDraftStatus.Posted"/> or
    /// <see cref="BlgSocialDraftStatus.Failed"/>.
    /// </summary>
    private async Task ApproveSocialDraftAsync(BlgSocialShareDraftDto draft)
    {
        _ = AuthState.IsLoggedIn;
        // The confirmation is cleared first so the confirm and cancel buttons are replaced before
        // the call runs.
        _socialDraftConfirmingApproveId = null;
        _socialDraftBusy = true;
        _socialDraftErrors.Remove(draft.Id);
        StateHasChanged();

        var result = await Api.ApproveAndPostBlgSocialShareDraftAsync(draft.Id);
        _socialDraftBusy = false;
        // Every outcome except Posted is recorded as an error, including outcomes the message
        // mapping does not name.
        if (result.Outcome != BlgSocialShareDraftApproveOutcome.Ok)
        {
            _socialDraftErrors[draft.Id] = SocialDraftApproveErrorMessage(result.Outcome);
        }
        StateHasChanged();
        if (_detail is not null)
        {
            await LoadDetailAsync(_detail.ExternalId);
        }
    }

    private string SocialDraftApproveErrorMessage(BlgSocialShareDraftApproveOutcome outcome) => outcome switch
    {
        BlgSocialShareDraftApproveOutcome.InvalidState => L["SocialDrafts_Error_Approve_WrongStatus"],
        BlgSocialShareDraftApproveOutcome.ProviderError => L["SocialDrafts_Error_Approve_NoConnection"],
        _ => L["SocialDrafts_Error_Approve"],
    };

    private async Task DismissSocialDraftAsync(BlgSocialShareDraftDto draft)
    {
        _ = AuthState.IsLoggedIn;
        _socialDraftBusy = true;
        _socialDraftErrors.Remove(draft.Id);
        StateHasChanged();

        // A dismiss reloads the detail whether or not it succeeded, so the card shows the stored
        // status.
        var dismissed = await Api.DismissBlgSocialShareDraftAsync(draft.Id);
        _socialDraftBusy = false;
        if (!dismissed)
        {
            _socialDraftErrors[draft.Id] = L["SocialDrafts_Error_Dismiss"];
        }
        StateHasChanged();
        if (_detail is not null)
        {
            await LoadDetailAsync(_detail.ExternalId);
        }
    }
}
