/*
 * Renders an admin page for one revenue-share author dispute, fetched by the DisputeId route
 * parameter, and lets the reviewer accept it with an amount or reject it with a written response.
 * OnParametersSetAsync calls LoadAsync, which fetches the dispute into _dispute and sets the
 * loading and failure flags that BuildPage reads to pick an error strip, a loading line, a
 * not-found line, or the summary plus action forms. The forms write into private fields through
 * change binders. AcceptAsync and RejectAsync post those fields and, on a non-null reply, swap in
 * the returned dispute and clear the inputs. The render tree is built by hand, and each helper
 * takes a base sequence number and emits fixed offsets from it.
 */
using System.Globalization;
using System.Net.Http.Json;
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
/// Admin dispute detail page — <c>/management/revenue-share/disputes/{DisputeId:guid}</c>.
///
/// <para>
/// Shows the full dispute — body text, reference, status, resolver actor +
/// timestamp — plus the <i>Accept</i> / <i>Reject</i> action sections while
/// the dispute is still open. When a linked proposal id is present it is
/// shown with a link to the ledger-adjustments queue.
/// </para>
///
/// <para>
/// Access is gated on the <c>Billing.Manage</c> policy by
/// <see cref="AuthGate"/>.
/// </para>
/// </summary>
[Route("/management/revenue-share/disputes/{DisputeId:guid}")]
public class DisputeDetail : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a bare, valueless attribute to every element this component emits, and also written
    /// into BackIconMarkup, so scoped styles keyed on that attribute match all of them.
    /// </summary>
    private const string ScopeId = "b-jtuwjcjtck";
    /// <summary>
    /// Custom format for the submitted and resolved timestamps. The quoted 'UTC' is literal text
    /// appended to the output; the value itself is not converted.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd HH:mm 'UTC'";

    /// <summary>
    /// Inserted as raw markup inside the back button. The icon is decorative (aria-hidden), so the
    /// button's accessible name comes from its aria-label.
    /// </summary>
    private const string BackIconMarkup =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-jtuwjcjtck><path d=\"M19 12H5M12 5l-7 7 7 7\" b-jtuwjcjtck></path></svg>";

    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private ILogger<DisputeDetail> Logger { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    /// <summary>
    /// Route-bound from the {DisputeId:guid} segment. A change to it re-runs OnParametersSetAsync,
    /// which loads the new dispute.
    /// </summary>
    [Parameter] public Guid DisputeId { get; set; }

    /// <summary>
    /// Null either before the first load finishes or when the API returned no dispute. BuildPage
    /// shows the not-found text only once _loading and _loadFailed are both false.
    /// </summary>
    private AuthorDisputeDto? _dispute;
    /// <summary>
    /// Starts true so the first render, before LoadAsync has finished, shows the loading line
    /// instead of the not-found text.
    /// </summary>
    private bool _loading = true;
    private bool _loadFailed;
    /// <summary>
    /// One flag shared by both forms, so while either submission is in flight both the Accept and
    /// the Reject buttons are disabled.
    /// </summary>
    private bool _submitting;
    private bool _acceptFailed;
    private bool _rejectFailed;

    /// <summary>
    /// Owns the token for the current load. LoadAsync cancels and replaces it on each call, and
    /// Dispose cancels it when the component goes away.
    /// </summary>
    private CancellationTokenSource? _cts;

    // Accept form state.
    private long _acceptAmount;
    /// <summary>
    /// Like the other form fields, this is written only by its input's change binder and cleared
    /// after a successful submission.
    /// </summary>
    private string _acceptReason = string.Empty;
    private string _acceptEvidence = string.Empty;

    // Reject form state.
    private string _rejectResponse = string.Empty;

    /// <summary>
    /// The page content is passed to AuthGate as its ChildContent with the Billing.Manage policy,
    /// so whether BuildPage output appears is up to AuthGate. Loading starts from
    /// OnParametersSetAsync regardless of that.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["DisputeDetail_PageTitle"].Value);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "Billing.Manage");
        builder.AddComponentParameter(6, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// The branches are checked in a fixed order: load failure first, then still loading, then a
    /// null dispute, and only then the summary and actions. A failed retry therefore keeps the
    /// error strip visible, because LoadAsync clears _loadFailed before each attempt.
    /// </summary>
    private void BuildPage(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "reconciliation-admin os-page");
        b.AddAttribute(2, "data-testid", "management-dispute-detail-page");
        b.AddAttribute(3, ScopeId);

        b.OpenElement(4, "header");
        b.AddAttribute(5, "class", "os-page__header");
        b.AddAttribute(6, ScopeId);

        b.OpenElement(7, "button");
        b.AddAttribute(8, "class", "os-page__back-btn");
        b.AddAttribute(9, "type", "button");
        // Goes back to the disputes queue route rather than using browser history.
        b.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => Navigation.NavigateTo("/management/revenue-share/disputes")));
        b.AddAttribute(11, "aria-label", L["DisputeDetail_BackToQueue"].Value);
        b.AddAttribute(12, ScopeId);
        b.AddMarkupContent(13, BackIconMarkup);
        b.CloseElement();

        b.OpenElement(14, "div");
        b.AddAttribute(15, "class", "os-page__header-text");
        b.AddAttribute(16, ScopeId);
        b.OpenElement(17, "h1");
        b.AddAttribute(18, "class", "os-page__title");
        b.AddAttribute(19, ScopeId);
        b.AddContent(20, L["DisputeDetail_PageTitle"].Value);
        b.CloseElement();
        b.OpenElement(21, "p");
        b.AddAttribute(22, "class", "os-page__subtitle");
        b.AddAttribute(23, ScopeId);
        b.AddContent(24, L["DisputeDetail_PageSubtitle"].Value);
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();

        // Sequence numbers jump from 24 to 30 and then to blocks of ten per branch, so each branch
        // has its own range and the diff can tell the branches apart.
        b.OpenElement(30, "div");
        b.AddAttribute(31, "class", "os-page__content");
        b.AddAttribute(32, ScopeId);

        if (_loadFailed)
        {
            b.OpenElement(40, "section");
            b.AddAttribute(41, "class", "os-page__section reconciliation-admin__error-strip");
            b.AddAttribute(42, "aria-live", "polite");
            b.AddAttribute(43, ScopeId);
            b.OpenElement(44, "h2");
            b.AddAttribute(45, "class", "os-page__section-heading");
            b.AddAttribute(46, ScopeId);
            b.AddContent(47, L["DisputeDetail_LoadFailed_Title"].Value);
            b.CloseElement();
            b.OpenElement(48, "p");
            b.AddAttribute(49, ScopeId);
            b.AddContent(50, L["DisputeDetail_LoadFailed_Body"].Value);
            b.CloseElement();
            b.OpenElement(51, "button");
            b.AddAttribute(52, "class", "os-btn os-btn-outline");
            b.AddAttribute(53, "type", "button");
            // Retry runs the same LoadAsync as the initial load, which clears every failure flag
            // and cancels any load still running.
            b.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
            b.AddAttribute(55, ScopeId);
            b.AddContent(56, L["Admin_RetryButton"].Value);
            b.CloseElement();
            b.CloseElement();
        }
        else if (_loading)
        {
            b.OpenElement(60, "p");
            b.AddAttribute(61, "class", "reconciliation-admin__loading");
            b.AddAttribute(62, ScopeId);
            b.AddContent(63, L["Disputes_Loading"].Value);
            b.CloseElement();
        }
        else if (_dispute is null)
        {
            b.OpenElement(70, "p");
            b.AddAttribute(71, "class", "reconciliation-admin__empty");
            b.AddAttribute(72, ScopeId);
            b.AddContent(73, L["DisputeDetail_NotFound"].Value);
            b.CloseElement();
        }
        else
        {
            var dispute = _dispute;

            // Regions give BuildSummary and BuildActions their own sequence-number space, so both
            // can start at 0 without clashing with the numbers used in this method.
            b.OpenRegion(80);
            BuildSummary(b, dispute);
            b.CloseRegion();

            // Actions are offered only while the status is Submitted or UnderReview. After a
            // successful accept or reject, _dispute is replaced by the server's copy, and a
            // changed status removes the forms on the next render.
            if (dispute.Status == "Submitted" || dispute.Status == "UnderReview")
            {
                b.OpenRegion(81);
                BuildActions(b);
                b.CloseRegion();
            }
        }

        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Builds a definition list of term/definition pairs. Each AddTerm base is followed by a
    /// definition block ten higher, so the helper offsets never overlap: AddTerm uses base..base+2
    /// and AddDefinition uses base..base+3.
    /// </summary>
    private void BuildSummary(RenderTreeBuilder b, AuthorDisputeDto dispute)
    {
        b.OpenElement(0, "section");
        b.AddAttribute(1, "class", "os-page__section");
        b.AddAttribute(2, "data-testid", "dispute-summary");
        b.AddAttribute(3, ScopeId);
        b.OpenElement(4, "dl");
        b.AddAttribute(5, "class", "os-page__details");
        b.AddAttribute(6, ScopeId);

        AddTerm(b, 10, "DisputeDetail_AuthorLabel");
        b.OpenElement(20, "dd");
        b.AddAttribute(21, ScopeId);
        b.OpenElement(22, "a");
        b.AddAttribute(23, "href", "/management/revenue-share/authors/" + dispute.AuthorId.ToString());
        b.AddAttribute(24, ScopeId);
        // Falls back to "#" plus the author id when AuthorName is null or empty; for example, an
        // empty name with id 42 shows "#42".
        b.AddContent(25, string.IsNullOrEmpty(dispute.AuthorName) ? $"#{dispute.AuthorId}" : dispute.AuthorName);
        b.CloseElement();
        b.CloseElement();

        AddTerm(b, 30, "DisputeDetail_SubjectLabel");
        AddDefinition(b, 40, dispute.Subject);

        AddTerm(b, 50, "DisputeDetail_BodyLabel");
        AddDefinition(b, 60, dispute.BodyText, preserveWhitespace: true);

        AddTerm(b, 70, "DisputeDetail_ReferenceLabel");
        b.OpenElement(80, "dd");
        b.AddAttribute(81, ScopeId);
        // The entry and payout-batch references are independent, so both lines can appear
        // together. The "none" text is shown only when neither id has a value.
        if (dispute.ReferenceEntryId is { } entryId)
        {
            b.OpenElement(82, "div");
            b.AddAttribute(83, ScopeId);
            // The localized text is used as a composite format string, with the id filled into its
            // {0} placeholder.
            b.AddContent(84, string.Format(L["DisputeDetail_ReferenceEntry"].Value, entryId));
            b.CloseElement();
        }
        if (dispute.ReferencePayoutBatchId is { } payoutBatchId)
        {
            b.OpenElement(85, "div");
            b.AddAttribute(86, ScopeId);
            b.AddContent(87, string.Format(L["DisputeDetail_ReferencePayoutBatch"].Value, payoutBatchId));
            b.CloseElement();
        }
        if (!dispute.ReferenceEntryId.HasValue && !dispute.ReferencePayoutBatchId.HasValue)
        {
            b.OpenElement(88, "em");
            b.AddAttribute(89, ScopeId);
            b.AddContent(90, L["DisputeDetail_ReferenceNone"].Value);
            b.CloseElement();
        }
        b.CloseElement();

        AddTerm(b, 100, "DisputeDetail_StatusLabel");
        b.OpenElement(110, "dd");
        b.AddAttribute(111, ScopeId);
        b.OpenElement(112, "span");
        // Accepted gets the locked badge class. Every other status, including unrecognized ones,
        // gets the pending class.
        b.AddAttribute(113, "class", "reconciliation-admin__badge " + StatusBadgeClass(dispute.Status));
        b.AddAttribute(114, "data-testid", "dispute-status-badge");
        b.AddAttribute(115, "data-status", dispute.Status);
        b.AddAttribute(116, ScopeId);
        b.AddContent(117, StatusLabel(dispute.Status));
        b.CloseElement();
        b.CloseElement();

        AddTerm(b, 120, "DisputeDetail_SubmittedAtLabel");
        AddDefinition(b, 130, dispute.SubmittedAtUtc.ToString(DateFormat));

        if (dispute.ResolvedByActorId is { } resolvedBy)
        {
            AddTerm(b, 140, "DisputeDetail_ResolvedByLabel");
            b.OpenElement(150, "dd");
            // The title attribute keeps the full actor id for hovering, while the visible text is
            // the shortened form from TrimActor.
            b.AddAttribute(151, "title", resolvedBy);
            b.AddAttribute(152, ScopeId);
            b.AddContent(153, TrimActor(resolvedBy));
            b.CloseElement();
        }

        if (dispute.ResolvedAtUtc is { } resolvedAt)
        {
            AddTerm(b, 160, "DisputeDetail_ResolvedAtLabel");
            AddDefinition(b, 170, resolvedAt.ToString(DateFormat));
        }

        if (dispute.LedgerAdjustmentProposalId is { } proposalId)
        {
            AddTerm(b, 180, "DisputeDetail_LinkedProposalLabel");
            b.OpenElement(190, "dd");
            b.AddAttribute(191, ScopeId);
            b.OpenElement(192, "a");
            // Links to the general ledger-adjustments queue, not to this proposal specifically.
            // The proposal id is shown underneath so it can be found there.
            b.AddAttribute(193, "href", "/management/revenue-share/ledger-adjustments");
            b.AddAttribute(194, "data-testid", "dispute-linked-proposal");
            b.AddAttribute(195, ScopeId);
            b.AddContent(196, L["DisputeDetail_LinkedProposalLink"].Value);
            b.CloseElement();
            b.OpenElement(197, "div");
            b.AddAttribute(198, "style", "font-family: monospace; font-size: 0.85em;");
            b.AddAttribute(199, "title", proposalId);
            b.AddAttribute(200, ScopeId);
            b.AddContent(201, proposalId);
            b.CloseElement();
            b.CloseElement();
        }

        // A reviewer response is shown only when it is non-empty. It reuses the reject form's
        // label and keeps its line breaks.
        if (!string.IsNullOrEmpty(dispute.ReviewerResponse))
        {
            AddTerm(b, 210, "DisputeDetail_RejectResponseLabel");
            AddDefinition(b, 220, dispute.ReviewerResponse, preserveWhitespace: true);
        }

        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Both sections are emitted in one pass under region 81. Accept uses sequence numbers 0–90 and
    /// Reject uses 100–154, so the error strips can come and go without shifting the other
    /// elements.
    /// </summary>
    private void BuildActions(RenderTreeBuilder b)
    {
        // Accept section.
        b.OpenElement(0, "section");
        b.AddAttribute(1, "class", "os-page__section");
        b.AddAttribute(2, "data-testid", "dispute-accept-section");
        b.AddAttribute(3, ScopeId);
        AddSectionIntro(b, 4, "DisputeDetail_AcceptHeading", "DisputeDetail_AcceptIntro");

        b.OpenElement(20, "label");
        b.AddAttribute(21, "style", "display: block; margin-bottom: var(--os-space-sm);");
        b.AddAttribute(22, ScopeId);
        b.AddContent(23, L["DisputeDetail_AmountLabel"].Value);
        b.AddMarkupContent(24, " ");
        b.OpenElement(25, "input");
        b.AddAttribute(26, "class", "os-input");
        b.AddAttribute(27, "type", "number");
        b.AddAttribute(28, "data-testid", "dispute-accept-amount");
        // The amount is formatted and parsed with the invariant culture, matching the
        // culture-neutral value format of a number input whatever the user's locale is.
        b.AddAttribute(29, "value", BindConverter.FormatValue(_acceptAmount, CultureInfo.InvariantCulture));
        b.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this,
            value => _acceptAmount = value, _acceptAmount, CultureInfo.InvariantCulture));
        // Tells the renderer that the onchange binder updates the value attribute, which keeps the
        // rendered value and the DOM in step for two-way binding.
        b.SetUpdatesAttributeName("value");
        b.AddAttribute(31, ScopeId);
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(40, "label");
        b.AddAttribute(41, "style", "display: block; margin-bottom: var(--os-space-sm);");
        b.AddAttribute(42, ScopeId);
        b.AddContent(43, L["DisputeDetail_ReasonLabel"].Value);
        b.AddMarkupContent(44, " ");
        b.OpenElement(45, "input");
        b.AddAttribute(46, "class", "os-input");
        b.AddAttribute(47, "style", "width: 100%;");
        b.AddAttribute(48, "placeholder", L["DisputeDetail_ReasonPlaceholder"].Value);
        b.AddAttribute(49, "data-testid", "dispute-accept-reason");
        b.AddAttribute(50, "value", BindConverter.FormatValue(_acceptReason));
        b.AddAttribute(51, "onchange", EventCallback.Factory.CreateBinder(this,
            value => _acceptReason = value, _acceptReason));
        b.SetUpdatesAttributeName("value");
        b.AddAttribute(52, ScopeId);
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(60, "label");
        b.AddAttribute(61, "style", "display: block;");
        b.AddAttribute(62, ScopeId);
        b.AddContent(63, L["DisputeDetail_EvidenceLabel"].Value);
        b.AddMarkupContent(64, " ");
        b.OpenElement(65, "textarea");
        b.AddAttribute(66, "class", "os-input");
        b.AddAttribute(67, "style", "width: 100%;");
        b.AddAttribute(68, "rows", "2");
        b.AddAttribute(69, "data-testid", "dispute-accept-evidence");
        b.AddAttribute(70, "value", BindConverter.FormatValue(_acceptEvidence));
        b.AddAttribute(71, "onchange", EventCallback.Factory.CreateBinder(this,
            value => _acceptEvidence = value, _acceptEvidence));
        b.SetUpdatesAttributeName("value");
        b.AddAttribute(72, ScopeId);
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(80, "button");
        b.AddAttribute(81, "class", "os-btn os-btn-primary");
        b.AddAttribute(82, "type", "button");
        b.AddAttribute(83, "style", "margin-top: var(--os-space-md);");
        // Disabled until CanAccept passes, and during any in-flight submission. AcceptAsync
        // repeats the CanAccept check in case it is invoked anyway.
        b.AddAttribute(84, "disabled", !CanAccept() || _submitting);
        b.AddAttribute(85, "data-testid", "dispute-accept-submit");
        b.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AcceptAsync));
        b.AddAttribute(87, ScopeId);
        b.AddContent(88, L["DisputeDetail_AcceptButton"].Value);
        b.CloseElement();

        if (_acceptFailed)
        {
            AddErrorStrip(b, 90, "DisputeDetail_AcceptFailedToast");
        }
        b.CloseElement();

        // Reject section.
        b.OpenElement(100, "section");
        b.AddAttribute(101, "class", "os-page__section");
        b.AddAttribute(102, "data-testid", "dispute-reject-section");
        b.AddAttribute(103, ScopeId);
        AddSectionIntro(b, 104, "DisputeDetail_RejectHeading", "DisputeDetail_RejectIntro");

        b.OpenElement(120, "label");
        b.AddAttribute(121, "style", "display: block;");
        b.AddAttribute(122, ScopeId);
        b.AddContent(123, L["DisputeDetail_RejectResponseLabel"].Value);
        b.AddMarkupContent(124, " ");
        b.OpenElement(125, "textarea");
        b.AddAttribute(126, "class", "os-input");
        b.AddAttribute(127, "style", "width: 100%;");
        b.AddAttribute(128, "rows", "3");
        b.AddAttribute(129, "data-testid", "dispute-reject-response");
        b.AddAttribute(130, "value", BindConverter.FormatValue(_rejectResponse));
        b.AddAttribute(131, "onchange", EventCallback.Factory.CreateBinder(this,
            value => _rejectResponse = value, _rejectResponse));
        b.SetUpdatesAttributeName("value");
        b.AddAttribute(132, ScopeId);
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(140, "button");
        b.AddAttribute(141, "class", "os-btn os-btn-outline");
        b.AddAttribute(142, "type", "button");
        b.AddAttribute(143, "style", "margin-top: var(--os-space-md);");
        b.AddAttribute(144, "disabled", !CanReject() || _submitting);
        b.AddAttribute(145, "data-testid", "dispute-reject-submit");
        b.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RejectAsync));
        b.AddAttribute(147, ScopeId);
        b.AddContent(148, L["DisputeDetail_RejectButton"].Value);
        b.CloseElement();

        if (_rejectFailed)
        {
            AddErrorStrip(b, 150, "DisputeDetail_RejectFailedToast");
        }
        b.CloseElement();
    }

    /// <summary>
    /// Emits a dt at seq..seq+2 with the localized text for key.
    /// </summary>
    private void AddTerm(RenderTreeBuilder b, int seq, string key)
    {
        b.OpenElement(seq, "dt");
        b.AddAttribute(seq + 1, ScopeId);
        b.AddContent(seq + 2, L[key].Value);
        b.CloseElement();
    }

    /// <summary>
    /// Emits a dd at seq..seq+3. When preserveWhitespace is false, seq+1 is simply skipped, so the
    /// remaining offsets stay the same either way. The pre-wrap style keeps line breaks in
    /// multi-line text such as the dispute body.
    /// </summary>
    private static void AddDefinition(RenderTreeBuilder b, int seq, string? text, bool preserveWhitespace = false)
    {
        b.OpenElement(seq, "dd");
        if (preserveWhitespace)
        {
            b.AddAttribute(seq + 1, "style", "white-space: pre-wrap;");
        }
        b.AddAttribute(seq + 2, ScopeId);
        b.AddContent(seq + 3, text);
        b.CloseElement();
    }

    /// <summary>
    /// Uses seven consecutive sequence numbers, seq..seq+6. Called with 4 and 104, it ends at 10
    /// and 110, below the next elements at 20 and 120.
    /// </summary>
    private void AddSectionIntro(RenderTreeBuilder b, int seq, string headingKey, string introKey)
    {
        b.OpenElement(seq, "h2");
        b.AddAttribute(seq + 1, "class", "os-page__section-heading");
        b.AddAttribute(seq + 2, ScopeId);
        b.AddContent(seq + 3, L[headingKey].Value);
        b.CloseElement();
        b.OpenElement(seq + 4, "p");
        b.AddAttribute(seq + 5, ScopeId);
        b.AddContent(seq + 6, L[introKey].Value);
        b.CloseElement();
    }

    /// <summary>
    /// Uses seq..seq+4, with an aria-live region so the failure text is announced when it appears.
    /// </summary>
    private void AddErrorStrip(RenderTreeBuilder b, int seq, string key)
    {
        b.OpenElement(seq, "p");
        b.AddAttribute(seq + 1, "class", "reconciliation-admin__error-strip");
        b.AddAttribute(seq + 2, "aria-live", "polite");
        b.AddAttribute(seq + 3, ScopeId);
        b.AddContent(seq + 4, L[key].Value);
        b.CloseElement();
    }

    /// <summary>
    /// Runs on the first render and again whenever parameters are set, so navigating to another
    /// dispute id on the same component instance reloads.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Trigger AuthState load before reading endpoints.
        _ = AuthState.IsLoggedIn;

        // Cancelling the previous token makes an older, slower request for a different id stop
        // updating the state that the newer request now owns.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        _loading = true;
        _loadFailed = false;
        _acceptFailed = false;
        _rejectFailed = false;
        // Forces a render now so the loading line replaces any previous dispute before the request
        // completes.
        StateHasChanged();

        try
        {
            _dispute = await Api.GetAdminDisputeAsync(DisputeId, ct);
        }
        catch (OperationCanceledException)
        {
            // A cancelled load leaves all state to whichever call cancelled it: either a newer
            // LoadAsync, or Dispose.
            return;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Admin dispute detail load failed for {DisputeId}.", DisputeId);
            _loadFailed = true;
        }
        finally
        {
            // Checks this call's own token, not _cts, which a newer load may already have
            // replaced. Only a load that was not superseded clears _loading and re-renders.
            if (!ct.IsCancellationRequested)
            {
                _loading = false;
                StateHasChanged();
            }
        }
    }

    private Task ReloadAsync() => LoadAsync();

    /// <summary>
    /// A non-zero amount of either sign plus a non-blank reason is required. For example, -500 with
    /// "overcharge" passes, while 0 with any reason, or 500 with only spaces, does not. Evidence is
    /// optional.
    /// </summary>
    private bool CanAccept() => _acceptAmount != 0L && !string.IsNullOrWhiteSpace(_acceptReason);
    /// <summary>
    /// Only a non-blank response is required to reject.
    /// </summary>
    private bool CanReject() => !string.IsNullOrWhiteSpace(_rejectResponse);

    private async Task AcceptAsync()
    {
        if (!CanAccept()) return;
        _ = AuthState.IsLoggedIn;

        _submitting = true;
        _acceptFailed = false;
        StateHasChanged();

        // Sends the trimmed reason, and the evidence trimmed or as null when blank.
        // CancellationToken.None means leaving the page does not cancel a submission that has
        // already started.
        var updated = await Api.AcceptAdminDisputeAsync(
            DisputeId,
            new AcceptAuthorDisputeRequest(
                _acceptAmount,
                _acceptReason.Trim(),
                string.IsNullOrWhiteSpace(_acceptEvidence) ? null : _acceptEvidence.Trim()),
            CancellationToken.None);

        // A null reply counts as failure. The typed inputs are kept so the reviewer can correct
        // them and resubmit.
        if (updated is null)
        {
            _acceptFailed = true;
            _submitting = false;
            StateHasChanged();
            return;
        }
        // The server's returned dispute replaces the local copy, which updates the status, the
        // resolver fields and possibly the action sections.
        _dispute = updated;
        _acceptAmount = 0L;
        _acceptReason = string.Empty;
        _acceptEvidence = string.Empty;
        _submitting = false;
        StateHasChanged();
    }

    private async Task RejectAsync()
    {
        if (!CanReject()) return;
        _ = AuthState.IsLoggedIn;

        _submitting = true;
        _rejectFailed = false;
        StateHasChanged();

        // Mirrors AcceptAsync: a trimmed response, no cancellation, and a null reply treated as
        // failure with the text kept.
        var updated = await Api.RejectAdminDisputeAsync(
            DisputeId,
            new RejectAuthorDisputeRequest(_rejectResponse.Trim()),
            CancellationToken.None);

        if (updated is null)
        {
            _rejectFailed = true;
            _submitting = false;
            StateHasChanged();
            return;
        }
        _dispute = updated;
        _rejectResponse = string.Empty;
        _submitting = false;
        StateHasChanged();
    }

    /// <summary>
    /// Unrecognized statuses are shown as their raw string. The localized values convert implicitly
    /// to string.
    /// </summary>
    private string StatusLabel(string status) => status switch
    {
        "Submitted" => L["Disputes_Status_Submitted"],
        "UnderReview" => L["Disputes_Status_UnderReview"],
        "Accepted" => L["Disputes_Status_Accepted"],
        "Rejected" => L["Disputes_Status_Rejected"],
        _ => status
    };

    private static string StatusBadgeClass(string status) => status switch
    {
        "Accepted" => "reconciliation-admin__badge--locked",
        "Rejected" => "reconciliation-admin__badge--pending",
        // UnderReview + Submitted both render as Pending.
        _ => "reconciliation-admin__badge--pending"
    };

    /// <summary>Trim the <c>provider|id</c> prefix for display.</summary>
    private static string TrimActor(string actorId)
    {
        // Strips text only when the separator has characters on both sides. "prov|42" becomes
        // "42"; "|42" (separator at 0), "prov|" (separator last) and "prov42" (no separator, -1)
        // are returned unchanged.
        var sep = actorId.IndexOf('|');
        return sep > 0 && sep < actorId.Length - 1
            ? actorId[(sep + 1)..]
            : actorId;
    }

    public void Dispose()
    {
        // Cancels any running load so its finally block skips StateHasChanged on a component that
        // is no longer rendered, then releases the token source.
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
