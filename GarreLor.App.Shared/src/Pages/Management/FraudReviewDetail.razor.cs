/*
 * Renders an admin detail page for one flagged fraud-review row, fetched by the Guid in the route,
 * and lets the reviewer approve or reject it while it is Pending. OnParametersSetAsync drives
 * LoadAsync, which fills _row and sets the _loading and _loadFailed flags. RenderPage checks those
 * flags in a fixed order to choose the error strip, the loading text, the not-found text or the
 * summary. The page is passed as child content to AuthGate together with a policy name.
 * ApproveAsync and RejectAsync post the note and swap the returned row into _row, which drives the
 * next render. A shared CancellationTokenSource lets a newer load or Dispose stop an older load
 * from resetting state or re-rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.RevenueShare;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// BL-9012d — Developer‑Admin **fraud review detail** page
/// (`/management/revenue-share/fraud-review/{FlaggedId:guid}`).
/// Renders the flagged row context and, when the row is currently
/// <c>Pending</c>, two decision forms:
///
///   - **Approve** — optional reviewer note inline. On success the row
///     flips to <c>Approved</c> and the backend self‑mints a paired
///     <c>fraud_clawback</c> ledger‑adjustment proposal in lockstep
///     (BL‑9012e). The component swaps in the returned row and the
///     linked‑proposal badge appears inline.
///   - **Reject** — reviewer note required (server enforces).
///
/// Identical chrome to the reconciliation / batch / ledger‑adjustment
/// detail pages: sticky-header back button, `os-page__section`,
/// single-column body.
/// </summary>
[Route("/management/revenue-share/fraud-review/{FlaggedId:guid}")]
public class FraudReviewDetail : ComponentBase, IDisposable
{
    /// <summary>
    /// Every visible text except data values and the page-title suffix comes from this localizer by
    /// key, cast to string at each use.
    /// </summary>
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private ILogger<FraudReviewDetail> Logger { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    /// <summary>
    /// Bound from the route segment, whose guid constraint keeps non-Guid paths from matching this
    /// page; each time it is set, OnParametersSetAsync reloads the row.
    /// </summary>
    [Parameter] public Guid FlaggedId { get; set; }

    /// <summary>
    /// Null means either not loaded yet or the API returned no row; RenderPage treats it as not
    /// found only once _loading and _loadFailed are both false.
    /// </summary>
    private FraudReviewItemDto? _row;
    /// <summary>
    /// Starts true so the first render, before LoadAsync has run, shows the loading text rather
    /// than the not-found text.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Checked before _loading in RenderPage, so the error strip with its retry button wins over
    /// every other body state.
    /// </summary>
    private bool _loadFailed;

    /// <summary>
    /// True for the duration of an approve or reject call and used to disable both decision buttons
    /// while one request is in flight.
    /// </summary>
    private bool _submitting;
    /// <summary>
    /// Each failure flag shows its own error strip under its form; LoadAsync clears both, and each
    /// action clears its own flag when a new attempt starts.
    /// </summary>
    private bool _approveFailed;
    private bool _rejectFailed;

    /// <summary>
    /// Bound to the textareas and reset to empty only after the server accepts the decision, so a
    /// failed attempt keeps the typed note.
    /// </summary>
    private string _approveNote = string.Empty;
    private string _rejectNote = string.Empty;

    /// <summary>
    /// Owned by LoadAsync, which cancels the previous source and creates a new one on each load;
    /// Dispose cancels the last one.
    /// </summary>
    private CancellationTokenSource? _cts;

    /// <summary>
    /// The quoted UTC is literal text and no time-zone conversion happens, so values print as they
    /// are held in the row.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd HH:mm 'UTC'";

    /// <summary>
    /// The tree is built by hand; each call site keeps a constant sequence number so the renderer's
    /// diff can match frames from one render to the next.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, (string)L["FraudReviewDetail_PageTitle"]);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n");

        // The whole page body is handed to AuthGate as ChildContent, along with the policy name
        // and the test id it uses on denial; what is shown instead is decided inside AuthGate.
        builder.OpenComponent<AuthGate>(5);
        builder.AddComponentParameter(6, "Policy", "Billing.Manage");
        builder.AddComponentParameter(7, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "reconciliation-admin os-page");
        builder.AddAttribute(11, "data-testid", "management-fraud-review-detail-page");

        // Header with back button, title and subtitle.
        builder.OpenElement(13, "header");
        builder.AddAttribute(14, "class", "os-page__header");

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "class", "os-page__back-btn");
        builder.AddAttribute(18, "type", "button");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => Navigation.NavigateTo("/management/revenue-share/fraud-review")));
        builder.AddAttribute(20, "aria-label", (string)L["FraudReviewDetail_BackToQueue"]);
        builder.AddMarkupContent(22,
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M19 12H5M12 5l-7 7 7 7\"></path></svg>");
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "os-page__header-text");
        builder.OpenElement(27, "h1");
        builder.AddAttribute(28, "class", "os-page__title");
        builder.AddContent(30, (string)L["FraudReviewDetail_PageTitle"]);
        builder.CloseElement();
        builder.OpenElement(32, "p");
        builder.AddAttribute(33, "class", "os-page__subtitle");
        builder.AddContent(35, (string)L["FraudReviewDetail_PageSubtitle"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Body.
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "os-page__content");

        // Order matters here: a failed load shows the error even if an older _row is still held,
        // and the not-found text appears only after loading finished without error.
        if (_loadFailed)
        {
            builder.OpenElement(40, "section");
            builder.AddAttribute(41, "class", "os-page__section reconciliation-admin__error-strip");
            builder.AddAttribute(42, "aria-live", "polite");
            builder.OpenElement(44, "h2");
            builder.AddAttribute(45, "class", "os-page__section-heading");
            builder.AddContent(47, (string)L["FraudReviewDetail_LoadFailed_Title"]);
            builder.CloseElement();
            builder.OpenElement(49, "p");
            builder.AddContent(51, (string)L["FraudReviewDetail_LoadFailed_Body"]);
            builder.CloseElement();
            builder.OpenElement(53, "button");
            builder.AddAttribute(54, "class", "os-btn os-btn-outline");
            builder.AddAttribute(55, "type", "button");
            // Retry reruns the same load for the current FlaggedId, with the same cancellation and
            // flag handling.
            builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
            builder.AddContent(58, (string)L["Admin_RetryButton"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_loading)
        {
            builder.OpenElement(59, "p");
            builder.AddAttribute(60, "class", "reconciliation-admin__loading");
            builder.AddContent(62, (string)L["FraudReview_Loading"]);
            builder.CloseElement();
        }
        else if (_row is null)
        {
            builder.OpenElement(63, "p");
            builder.AddAttribute(64, "class", "reconciliation-admin__empty");
            builder.AddContent(66, (string)L["FraudReviewDetail_NotFound"]);
            builder.CloseElement();
        }
        else
        {
            var row = _row;
            RenderSummary(builder, row);
            // Decision forms exist only for a Pending row; once approve or reject returns a row
            // with another status, the next render drops them and the summary shows that row's
            // resolution fields.
            if (row.Status == "Pending")
            {
                RenderDecisionForms(builder, row);
            }
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderSummary(RenderTreeBuilder builder, FraudReviewItemDto row)
    {
        builder.OpenElement(67, "section");
        builder.AddAttribute(68, "class", "os-page__section");
        builder.AddAttribute(69, "data-testid", "fraud-summary");
        builder.OpenElement(71, "dl");
        builder.AddAttribute(72, "class", "os-page__details");

        builder.OpenElement(74, "dt");
        builder.AddContent(76, (string)L["FraudReviewDetail_AuthorLabel"]);
        builder.CloseElement();
        builder.OpenElement(78, "dd");
        builder.OpenElement(80, "a");
        builder.AddAttribute(81, "href", "/management/revenue-share/authors/" + row.AuthorId.ToString());
        // Falls back to the id with a hash prefix when the name is null or empty, so the link
        // always has text.
        builder.AddContent(83, string.IsNullOrEmpty(row.AuthorName) ? $"#{row.AuthorId}" : row.AuthorName);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(85, "dt");
        builder.AddContent(87, (string)L["FraudReviewDetail_StoryLabel"]);
        builder.CloseElement();
        builder.OpenElement(89, "dd");
        builder.AddContent(91, row.StoryId);
        builder.CloseElement();

        builder.OpenElement(93, "dt");
        builder.AddContent(95, (string)L["FraudReviewDetail_NetworkLabel"]);
        builder.CloseElement();
        builder.OpenElement(97, "dd");
        builder.AddContent(99, row.Network);
        builder.CloseElement();

        builder.OpenElement(101, "dt");
        builder.AddContent(103, (string)L["FraudReviewDetail_PlacementLabel"]);
        builder.CloseElement();
        builder.OpenElement(105, "dd");
        builder.AddContent(107, row.Placement);
        builder.CloseElement();

        builder.OpenElement(109, "dt");
        builder.AddContent(111, (string)L["FraudReviewDetail_ReportedAmountLabel"]);
        builder.CloseElement();
        builder.OpenElement(113, "dd");
        // Amounts arrive in euro cents and go through FormatEur for display.
        builder.AddContent(115, FormatEur(row.ReportedGrossEurCents));
        builder.CloseElement();

        builder.OpenElement(117, "dt");
        builder.AddContent(119, (string)L["FraudReviewDetail_CeilingLabel"]);
        builder.CloseElement();
        builder.OpenElement(121, "dd");
        builder.AddContent(123, FormatEur(row.CeilingEurCents));
        builder.CloseElement();

        builder.OpenElement(125, "dt");
        builder.AddContent(127, (string)L["FraudReviewDetail_OccurredAtLabel"]);
        builder.CloseElement();
        builder.OpenElement(129, "dd");
        builder.AddContent(131, row.OccurredAtUtc.ToString(DateFormat));
        builder.CloseElement();

        builder.OpenElement(133, "dt");
        builder.AddContent(135, (string)L["FraudReviewDetail_StatusLabel"]);
        builder.CloseElement();
        builder.OpenElement(137, "dd");
        builder.OpenElement(139, "span");
        // Badge text and modifier class both come from the raw status string; an unknown status
        // shows as itself with the pending styling.
        builder.AddAttribute(140, "class", "reconciliation-admin__badge " + StatusBadgeClass(row.Status));
        builder.AddContent(142, StatusLabel(row.Status));
        builder.CloseElement();
        builder.CloseElement();

        // Each optional row from here on is emitted only when its value is non-null or, for text,
        // non-empty.
        if (row.ResolvedByActorId is { } resolvedBy)
        {
            builder.OpenElement(143, "dt");
            builder.AddContent(145, (string)L["FraudReviewDetail_ResolvedByLabel"]);
            builder.CloseElement();
            builder.OpenElement(147, "dd");
            // The full actor id stays available as a tooltip while the cell shows the shortened
            // form from TrimActor.
            builder.AddAttribute(148, "title", resolvedBy);
            builder.AddContent(150, TrimActor(resolvedBy));
            builder.CloseElement();
        }

        if (row.ResolvedAtUtc is { } resolvedAt)
        {
            builder.OpenElement(151, "dt");
            builder.AddContent(153, (string)L["FraudReviewDetail_ResolvedAtLabel"]);
            builder.CloseElement();
            builder.OpenElement(155, "dd");
            builder.AddContent(157, resolvedAt.ToString(DateFormat));
            builder.CloseElement();
        }

        if (row.LedgerAdjustmentProposalId is { } proposalId)
        {
            builder.OpenElement(158, "dt");
            builder.AddContent(160, (string)L["FraudReviewDetail_LinkedProposalLabel"]);
            builder.CloseElement();
            builder.OpenElement(162, "dd");
            builder.OpenElement(164, "a");
            // The link targets the adjustments list, not the proposal itself; the id printed
            // underneath lets the reviewer find the entry there.
            builder.AddAttribute(165, "href", "/management/revenue-share/ledger-adjustments");
            builder.AddAttribute(166, "data-testid", "fraud-linked-proposal");
            builder.AddContent(168, (string)L["FraudReviewDetail_LinkedProposalLink"]);
            builder.CloseElement();
            builder.OpenElement(170, "div");
            builder.AddAttribute(171, "style", "font-family: monospace; font-size: 0.85em;");
            builder.AddAttribute(172, "title", proposalId);
            builder.AddContent(174, proposalId);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(row.ReviewerNote))
        {
            builder.OpenElement(175, "dt");
            builder.AddContent(177, (string)L["FraudReviewDetail_ReviewerNoteLabel"]);
            builder.CloseElement();
            builder.OpenElement(179, "dd");
            builder.AddAttribute(180, "style", "white-space: pre-wrap;");
            builder.AddContent(182, row.ReviewerNote);
            builder.CloseElement();
        }

        // The payload is shown verbatim in a scrolling pre block capped at 320px high; AddContent
        // emits it as text, so markup inside it is not interpreted.
        if (!string.IsNullOrEmpty(row.RawNetworkPayload))
        {
            builder.OpenElement(183, "dt");
            builder.AddContent(185, (string)L["FraudReviewDetail_PayloadLabel"]);
            builder.CloseElement();
            builder.OpenElement(187, "dd");
            builder.OpenElement(189, "pre");
            builder.AddAttribute(190, "style", "white-space: pre-wrap; font-size: 0.85em; max-height: 320px; overflow-y: auto;");
            builder.AddContent(192, row.RawNetworkPayload);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderDecisionForms(RenderTreeBuilder builder, FraudReviewItemDto row)
    {
        // Approve form.
        builder.OpenElement(193, "section");
        builder.AddAttribute(194, "class", "os-page__section");
        builder.AddAttribute(195, "data-testid", "fraud-approve-section");
        builder.OpenElement(197, "h2");
        builder.AddAttribute(198, "class", "os-page__section-heading");
        builder.AddContent(200, (string)L["FraudReviewDetail_ApproveHeading"]);
        builder.CloseElement();
        builder.OpenElement(202, "p");
        // The localized intro is a composite format string whose first placeholder receives the
        // formatted reported amount, for example 123456 cents shows as €1,234.56.
        builder.AddContent(204, string.Format((string)L["FraudReviewDetail_ApproveIntro"], FormatEur(row.ReportedGrossEurCents)));
        builder.CloseElement();

        builder.OpenElement(206, "label");
        builder.AddAttribute(207, "style", "display: block;");
        builder.AddContent(209, (string)L["FraudReviewDetail_NoteLabel"]);
        builder.OpenElement(211, "textarea");
        builder.AddAttribute(212, "class", "os-input");
        builder.AddAttribute(213, "style", "width: 100%;");
        builder.AddAttribute(214, "rows", "2");
        // FormatValue, CreateBinder and SetUpdatesAttributeName together form a two-way binding:
        // the value attribute tracks the field and the DOM change event writes back to it.
        builder.AddAttribute(215, "value", BindConverter.FormatValue(_approveNote));
        builder.AddAttribute(216, "onchange", EventCallback.Factory.CreateBinder(this,
            (string value) => _approveNote = value, _approveNote));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(219, "button");
        builder.AddAttribute(220, "class", "os-btn os-btn-primary");
        builder.AddAttribute(221, "type", "button");
        builder.AddAttribute(222, "style", "margin-top: var(--os-space-md);");
        // Approve has no note requirement, so only an in-flight submit disables it.
        builder.AddAttribute(223, "disabled", _submitting);
        builder.AddAttribute(224, "data-testid", "fraud-approve-confirm");
        builder.AddAttribute(225, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApproveAsync));
        builder.AddContent(227, (string)L["FraudReviewDetail_ApproveButton"]);
        builder.CloseElement();

        if (_approveFailed)
        {
            builder.OpenElement(228, "p");
            builder.AddAttribute(229, "class", "reconciliation-admin__error-strip");
            builder.AddAttribute(230, "aria-live", "polite");
            builder.AddContent(232, (string)L["FraudReviewDetail_ApproveFailedToast"]);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Reject form.
        builder.OpenElement(233, "section");
        builder.AddAttribute(234, "class", "os-page__section");
        builder.AddAttribute(235, "data-testid", "fraud-reject-section");
        builder.OpenElement(237, "h2");
        builder.AddAttribute(238, "class", "os-page__section-heading");
        builder.AddContent(240, (string)L["FraudReviewDetail_RejectHeading"]);
        builder.CloseElement();
        builder.OpenElement(242, "p");
        builder.AddContent(244, (string)L["FraudReviewDetail_RejectIntro"]);
        builder.CloseElement();

        builder.OpenElement(246, "label");
        builder.AddAttribute(247, "style", "display: block;");
        builder.AddContent(249, (string)L["FraudReviewDetail_RejectNoteLabel"]);
        builder.OpenElement(251, "textarea");
        builder.AddAttribute(252, "class", "os-input");
        builder.AddAttribute(253, "style", "width: 100%;");
        builder.AddAttribute(254, "rows", "3");
        builder.AddAttribute(255, "value", BindConverter.FormatValue(_rejectNote));
        // The binder listens to change, which a textarea raises when it loses focus, so
        // _rejectNote and therefore the Reject button's enabled state follow typing only after
        // focus leaves the field.
        builder.AddAttribute(256, "onchange", EventCallback.Factory.CreateBinder(this,
            (string value) => _rejectNote = value, _rejectNote));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(259, "button");
        builder.AddAttribute(260, "class", "os-btn os-btn-outline");
        builder.AddAttribute(261, "type", "button");
        builder.AddAttribute(262, "style", "margin-top: var(--os-space-md);");
        // Disabled while the note is empty or whitespace-only, or while either decision is
        // submitting.
        builder.AddAttribute(263, "disabled", !CanReject() || _submitting);
        builder.AddAttribute(264, "data-testid", "fraud-reject-confirm");
        builder.AddAttribute(265, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RejectAsync));
        builder.AddContent(267, (string)L["FraudReviewDetail_RejectButton"]);
        builder.CloseElement();

        if (_rejectFailed)
        {
            builder.OpenElement(268, "p");
            builder.AddAttribute(269, "class", "reconciliation-admin__error-strip");
            builder.AddAttribute(270, "aria-live", "polite");
            builder.AddContent(272, (string)L["FraudReviewDetail_RejectFailedToast"]);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Runs on the first render and again whenever parameters are set, for example when navigation
    /// reuses this component for another flagged id.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        // Cancelling the previous source marks its token, so an older load that finishes later
        // skips the finally block's reset of _loading and its re-render, leaving both to this
        // newer load.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;
        // Flags are reset and a render requested before the await, so the loading text replaces
        // any earlier error while the request runs.
        _loading = true;
        _loadFailed = false;
        _approveFailed = false;
        _rejectFailed = false;
        StateHasChanged();

        try
        {
            // A null result is stored as is and renders as not found.
            _row = await Api.GetFraudReviewDetailAsync(FlaggedId, ct);
        }
        catch (OperationCanceledException)
        {
            // A cancelled load leaves _row and the flags as they are. The finally block still
            // runs but leaves _loading to the newer load that caused the cancel.
            return;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex,
                "Fraud-review detail load failed for {FlaggedId}.",
                FlaggedId);
            // _row keeps whatever it held before, but the error strip takes precedence in
            // RenderPage.
            _loadFailed = true;
        }
        finally
        {
            // Dispose also cancels this token, so a load that ends after disposal does not call
            // StateHasChanged on the disposed component.
            if (!ct.IsCancellationRequested)
            {
                _loading = false;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// Gives the retry button a Task-returning handler that behaves exactly like a fresh load.
    /// </summary>
    private Task ReloadAsync() => LoadAsync();

    /// <summary>
    /// Shared by the Reject button's disabled state and RejectAsync's guard; a whitespace-only note
    /// counts as empty.
    /// </summary>
    private bool CanReject() => !string.IsNullOrWhiteSpace(_rejectNote);

    private async Task ApproveAsync()
    {
        _ = AuthState.IsLoggedIn;
        // The render requested here shows both buttons disabled before the request is awaited.
        _submitting = true;
        _approveFailed = false;
        StateHasChanged();

        // Empty or whitespace-only input is sent as null, otherwise the trimmed text, so "  ok "
        // is sent as "ok".
        var trimmed = string.IsNullOrWhiteSpace(_approveNote)
            ? null
            : _approveNote.Trim();

        var updated = await Api.ApproveFraudReviewAsync(
            FlaggedId,
            new ApproveFraudReviewRequest(trimmed));

        // A null response is the only failure signal handled here; any non-null response is taken
        // as the updated row.
        if (updated is null)
        {
            _approveFailed = true;
        }
        else
        {
            // Replacing the row instead of reloading shows the server's new status and any linked
            // proposal id at once.
            _row = updated;
            _approveNote = string.Empty;
        }

        _submitting = false;
        StateHasChanged();
    }

    private async Task RejectAsync()
    {
        // Guards the handler independently of the disabled attribute; a blank note returns before
        // any state change or request.
        if (!CanReject()) return;
        _ = AuthState.IsLoggedIn;
        _submitting = true;
        _rejectFailed = false;
        StateHasChanged();

        var updated = await Api.RejectFraudReviewAsync(
            FlaggedId,
            new RejectFraudReviewRequest(_rejectNote.Trim()));

        if (updated is null)
        {
            _rejectFailed = true;
        }
        else
        {
            _row = updated;
            _rejectNote = string.Empty;
        }

        _submitting = false;
        StateHasChanged();
    }

    /// <summary>
    /// Maps the three known statuses to localized labels, converting each LocalizedString to
    /// string; any other value is shown unchanged.
    /// </summary>
    private string StatusLabel(string status) => status switch
    {
        "Pending" => L["FraudReview_Status_Pending"],
        "Approved" => L["FraudReview_Status_Approved"],
        "Rejected" => L["FraudReview_Status_Rejected"],
        _ => status,
    };

    /// <summary>
    /// Only Approved gets the locked modifier; every other status, known or not, uses the pending
    /// one.
    /// </summary>
    private static string StatusBadgeClass(string status) => status switch
    {
        "Approved" => "reconciliation-admin__badge--locked",
        "Rejected" => "reconciliation-admin__badge--pending",
        _ => "reconciliation-admin__badge--pending",
    };

    /// <summary>
    /// Converts cents to a decimal and formats it as en-US currency with the dollar sign swapped
    /// for the euro sign, so grouping and decimals stay fixed whatever the current culture: 123456
    /// becomes 1234.56m, then "$1,234.56", then "€1,234.56".
    /// </summary>
    private static string FormatEur(long cents)
    {
        var decimalValue = cents / 100m;
        return decimalValue.ToString("C", System.Globalization.CultureInfo.GetCultureInfo("en-US"))
            .Replace("$", "€");
    }

    private static string TrimActor(string actorId)
    {
        // actorId is `{provider}|{sub-or-email}`; the visible tail
        // alone is sufficient for the operator's purposes.
        var pipe = actorId.IndexOf('|');
        // The tail is taken only when the first pipe sits after the first character and before the
        // last: "prov|abc" yields "abc" and "a|b|c" yields "b|c", while "|abc", "prov|" and a
        // string without a pipe are returned whole.
        return pipe > 0 && pipe < actorId.Length - 1
            ? actorId[(pipe + 1)..]
            : actorId;
    }

    /// <summary>
    /// Cancels any in-flight load so its finally block skips the re-render, then releases the
    /// source.
    /// </summary>
    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
