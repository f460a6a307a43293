/*
 * Renders, by hand-built render tree, a page where a signed-in user who has an author record can
 * file a dispute and see the disputes they filed before. OnInitializedAsync looks up the author
 * for the current user and sets _authChecked, _isAllowed and _authorId. BuildRenderTree branches
 * on those flags, showing a loading line, a not-signed-in message, or the form plus history.
 * LoadHistoryAsync fills _rows from the API and is called after initialization and after each
 * successful submit. A single CancellationTokenSource, created during initialization and cancelled
 * in Dispose, is shared by the initial lookup and every history load.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.RevenueShare;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// Creator-side page for disputing a decision. It holds a form for a new dispute
/// and a table with the author's dispute history.
/// </summary>
[Route("/profile/disputes")]
public class Disputes : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a valueless attribute to each element this component emits, so that style rules
    /// scoped to this attribute match them; elements added later need it too or those rules will
    /// not reach them.
    /// </summary>
    private const string CssScope = "b-6v2oyeyp1s";

    [Inject] private IStringLocalizer<ProfileResource> L { get; set; } = default!;
    [Inject] private ILogger<Disputes> Logger { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    /// <summary>
    /// Stays false until OnInitializedAsync has decided access, and the page shows only the loading
    /// line while it is false.
    /// </summary>
    private bool _authChecked;
    private bool _isAllowed;
    /// <summary>
    /// Null until the author lookup succeeds; CanSubmit and LoadHistoryAsync both do nothing useful
    /// without it.
    /// </summary>
    private int? _authorId;

    // Form state.
    private string _subject = string.Empty;
    private string _body = string.Empty;
    /// <summary>
    /// Held as raw text and parsed as a Guid only at submit time, so partial or malformed input
    /// never raises an error while typing.
    /// </summary>
    private string _referenceEntryIdRaw = string.Empty;
    private string _referencePayoutIdRaw = string.Empty;
    /// <summary>
    /// Guards against a second submit while one is in flight and disables the button during that
    /// time.
    /// </summary>
    private bool _submitting;
    /// <summary>
    /// Reset together with _submitSucceeded at the start of each submit, so at most one of the two
    /// messages shows afterwards.
    /// </summary>
    private bool _submitFailed;
    private bool _submitSucceeded;

    // History.
    private List<AuthorDisputeDto> _rows = new();
    private bool _loading;

    /// <summary>
    /// Created only for a signed-in user, so it may still be null when Dispose runs.
    /// </summary>
    private CancellationTokenSource? _cts;

    /// <summary>
    /// Sequence numbers are fixed literals tied to source position and must stay unique and in
    /// order, since the renderer diffs on them; a new element needs new numbers rather than reused
    /// ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, (string)L["Disputes_PageTitle"]);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "reconciliation-admin");
        builder.AddAttribute(7, "data-testid", "profile-disputes-page");
        builder.AddAttribute(8, CssScope);

        builder.OpenComponent<PageHero>(9);
        builder.AddComponentParameter(10, "Title", (string)L["Disputes_PageTitle"]);
        builder.AddComponentParameter(11, "Description", (string)L["Disputes_PageSubtitle"]);
        builder.AddAttribute(12, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(13, "a");
            crumb.AddAttribute(14, "class", "page-hero__back");
            crumb.AddAttribute(15, "href", "/profile");
            crumb.AddAttribute(16, "data-testid", "disputes-back");
            crumb.AddAttribute(17, CssScope);
            crumb.AddMarkupContent(18, "← ");
            crumb.AddContent(19, (string)L["Disputes_BackToProfile"]);
            crumb.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(20, "\r\n\r\n    ");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "os-page__content");
        builder.AddAttribute(23, CssScope);

        // Three exclusive states: access not yet decided, denied (not signed in, no author record,
        // or lookup failed), and allowed.
        if (!_authChecked)
        {
            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "class", "reconciliation-admin__loading");
            builder.AddAttribute(26, CssScope);
            builder.AddContent(27, (string)L["Disputes_Loading"]);
            builder.CloseElement();
        }
        else if (!_isAllowed)
        {
            builder.OpenElement(28, "p");
            builder.AddAttribute(29, "class", "reconciliation-admin__empty");
            builder.AddAttribute(30, CssScope);
            builder.AddContent(31, (string)L["Disputes_NotSignedIn"]);
            builder.CloseElement();
        }
        else
        {
            // New dispute form.
            builder.OpenElement(32, "section");
            builder.AddAttribute(33, "class", "os-page__section");
            builder.AddAttribute(34, CssScope);

            builder.OpenElement(35, "h2");
            builder.AddAttribute(36, "class", "os-page__section-heading");
            builder.AddAttribute(37, CssScope);
            builder.AddContent(38, (string)L["Disputes_NewHeading"]);
            builder.CloseElement();
            builder.AddMarkupContent(39, "\r\n\r\n                ");

            builder.OpenElement(40, "label");
            builder.AddAttribute(41, "style", "display: block; margin-bottom: var(--os-space-sm);");
            builder.AddAttribute(42, CssScope);
            builder.AddContent(43, (string)L["Disputes_SubjectLabel"]);
            builder.AddMarkupContent(44, "\r\n                    ");
            builder.OpenElement(45, "input");
            builder.AddAttribute(46, "class", "os-input");
            builder.AddAttribute(47, "style", "width: 100%;");
            builder.AddAttribute(48, "placeholder", (string)L["Disputes_SubjectPlaceholder"]);
            builder.AddAttribute(49, "data-testid", "profile-dispute-subject");
            // Two-way binding: the value attribute shows the field, the onchange binder writes it
            // back, and SetUpdatesAttributeName lets the renderer keep the DOM value in step.
            // Because this fires on change rather than on each keystroke, the submit button's
            // enabled state refreshes only after the field loses focus.
            builder.AddAttribute(50, "value", BindConverter.FormatValue(_subject));
            builder.AddAttribute<ChangeEventArgs>(51, "onchange",
                EventCallback.Factory.CreateBinder(this, value => _subject = value, _subject));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(52, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(53, "\r\n                ");

            builder.OpenElement(54, "label");
            builder.AddAttribute(55, "style", "display: block; margin-bottom: var(--os-space-sm);");
            builder.AddAttribute(56, CssScope);
            builder.AddContent(57, (string)L["Disputes_BodyLabel"]);
            builder.AddMarkupContent(58, "\r\n                    ");
            builder.OpenElement(59, "textarea");
            builder.AddAttribute(60, "class", "os-input");
            builder.AddAttribute(61, "style", "width: 100%;");
            builder.AddAttribute(62, "rows", "5");
            builder.AddAttribute(63, "placeholder", (string)L["Disputes_BodyPlaceholder"]);
            builder.AddAttribute(64, "data-testid", "profile-dispute-body");
            // A textarea uses the same value/onchange binding as the input above; its text is
            // trimmed only when the request is built.
            builder.AddAttribute(65, "value", BindConverter.FormatValue(_body));
            builder.AddAttribute<ChangeEventArgs>(66, "onchange",
                EventCallback.Factory.CreateBinder(this, value => _body = value, _body));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(67, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(68, "\r\n                ");

            // The two optional reference fields; their contents are not validated here and do not
            // affect whether the button is enabled.
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "reconciliation-admin__range");
            builder.AddAttribute(71, CssScope);

            builder.OpenElement(72, "label");
            builder.AddAttribute(73, CssScope);
            builder.AddContent(74, (string)L["Disputes_ReferenceEntryLabel"]);
            builder.AddMarkupContent(75, "\r\n                        ");
            builder.OpenElement(76, "input");
            builder.AddAttribute(77, "class", "os-input");
            builder.AddAttribute(78, "type", "text");
            builder.AddAttribute(79, "value", BindConverter.FormatValue(_referenceEntryIdRaw));
            builder.AddAttribute<ChangeEventArgs>(80, "onchange",
                EventCallback.Factory.CreateBinder(this, value => _referenceEntryIdRaw = value, _referenceEntryIdRaw));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(81, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(82, "\r\n                    ");

            builder.OpenElement(83, "label");
            builder.AddAttribute(84, CssScope);
            builder.AddContent(85, (string)L["Disputes_ReferencePayoutLabel"]);
            builder.AddMarkupContent(86, "\r\n                        ");
            builder.OpenElement(87, "input");
            builder.AddAttribute(88, "class", "os-input");
            builder.AddAttribute(89, "type", "text");
            builder.AddAttribute(90, "value", BindConverter.FormatValue(_referencePayoutIdRaw));
            builder.AddAttribute<ChangeEventArgs>(91, "onchange",
                EventCallback.Factory.CreateBinder(this, value => _referencePayoutIdRaw = value, _referencePayoutIdRaw));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(92, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(93, "\r\n\r\n                ");

            builder.OpenElement(94, "button");
            builder.AddAttribute(95, "class", "os-btn os-btn-primary");
            builder.AddAttribute(96, "type", "button");
            builder.AddAttribute(97, "style", "margin-top: var(--os-space-md);");
            // The disabled state reflects the last render only, which is why SubmitAsync repeats
            // the same checks before acting.
            builder.AddAttribute(98, "disabled", !CanSubmit() || _submitting);
            builder.AddAttribute(99, "data-testid", "profile-dispute-submit");
            // The callback targets this component, so a render follows once SubmitAsync completes,
            // on top of its own StateHasChanged calls.
            builder.AddAttribute<MouseEventArgs>(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
            builder.AddAttribute(101, CssScope);
            builder.AddContent(102, (string)L["Disputes_SubmitButton"]);
            builder.CloseElement();

            if (_submitFailed)
            {
                builder.OpenElement(103, "p");
                builder.AddAttribute(104, "class", "reconciliation-admin__error-strip");
                builder.AddAttribute(105, "aria-live", "polite");
                builder.AddAttribute(106, CssScope);
                builder.AddContent(107, (string)L["Disputes_SubmitFailedToast"]);
                builder.CloseElement();
            }
            if (_submitSucceeded)
            {
                builder.OpenElement(108, "p");
                builder.AddAttribute(109, "class", "reconciliation-admin__note");
                builder.AddAttribute(110, "aria-live", "polite");
                builder.AddAttribute(111, CssScope);
                builder.AddContent(112, (string)L["Disputes_SubmitSuccessToast"]);
                builder.CloseElement();
            }
            builder.CloseElement();

            // History.
            builder.OpenElement(113, "section");
            builder.AddAttribute(114, "class", "os-page__section");
            builder.AddAttribute(115, CssScope);

            builder.OpenElement(116, "h2");
            builder.AddAttribute(117, "class", "os-page__section-heading");
            builder.AddAttribute(118, CssScope);
            builder.AddContent(119, (string)L["Disputes_HistoryHeading"]);
            builder.CloseElement();

            // Loading is checked first, so during a reload the earlier rows are hidden behind the
            // loading line instead of showing stale data.
            if (_loading)
            {
                builder.OpenElement(120, "p");
                builder.AddAttribute(121, "class", "reconciliation-admin__loading");
                builder.AddAttribute(122, CssScope);
                builder.AddContent(123, (string)L["Disputes_Loading"]);
                builder.CloseElement();
            }
            else if (_rows.Count == 0)
            {
                builder.OpenComponent<EmptyState>(124);
                builder.AddComponentParameter(125, "Title", L["Disputes_Empty"].Value);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(126, "div");
                builder.AddAttribute(127, "class", "reconciliation-admin__table-wrap-v2");
                builder.AddAttribute(128, CssScope);

                builder.OpenElement(129, "table");
                builder.AddAttribute(130, "class", "reconciliation-admin__table");
                builder.AddAttribute(131, "data-testid", "profile-dispute-history-table");
                builder.AddAttribute(132, CssScope);

                builder.OpenElement(133, "thead");
                builder.AddAttribute(134, CssScope);
                builder.OpenElement(135, "tr");
                builder.AddAttribute(136, CssScope);
                builder.OpenElement(137, "th");
                builder.AddAttribute(138, CssScope);
                builder.AddContent(139, (string)L["Disputes_TableSubmitted"]);
                builder.CloseElement();
                builder.AddMarkupContent(140, "\r\n                                    ");
                builder.OpenElement(141, "th");
                builder.AddAttribute(142, CssScope);
                builder.AddContent(143, (string)L["Disputes_TableSubject"]);
                builder.CloseElement();
                builder.AddMarkupContent(144, "\r\n                                    ");
                builder.OpenElement(145, "th");
                builder.AddAttribute(146, CssScope);
                builder.AddContent(147, (string)L["Disputes_TableStatus"]);
                builder.CloseElement();
                builder.AddMarkupContent(148, "\r\n                                    ");
                builder.OpenElement(149, "th");
                builder.AddAttribute(150, CssScope);
                builder.AddContent(151, (string)L["Disputes_TableResponse"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(152, "\r\n                            ");

                builder.OpenElement(153, "tbody");
                builder.AddAttribute(154, CssScope);
                // Rows are shown in the order the API returned them; no sorting happens here.
                foreach (var row in _rows)
                {
                    builder.OpenElement(155, "tr");
                    builder.AddAttribute(156, "data-testid", "profile-dispute-row");
                    // Carries the raw status value, unlike the localized label in the badge below.
                    builder.AddAttribute(157, "data-dispute-status", row.Status);
                    builder.AddAttribute(158, CssScope);

                    builder.OpenElement(159, "td");
                    builder.AddAttribute(160, CssScope);
                    // Only the date part is shown, formatted from the UTC timestamp as received,
                    // with no conversion to local time.
                    builder.AddContent(161, row.SubmittedAtUtc.ToString("yyyy-MM-dd"));
                    builder.CloseElement();
                    builder.AddMarkupContent(162, "\r\n                                        ");

                    builder.OpenElement(163, "td");
                    builder.AddAttribute(164, "class", "reconciliation-admin__failure-reason");
                    builder.AddAttribute(165, "title", row.Subject);
                    builder.AddAttribute(166, CssScope);
                    // Long subjects are cut to 60 characters plus an ellipsis, with the full text
                    // in the title attribute; for example a 75-character subject shows its first
                    // 60 characters and then "…".
                    builder.AddContent(167, row.Subject.Length > 60 ? row.Subject.Substring(0, 60) + "…" : row.Subject);
                    builder.CloseElement();
                    builder.AddMarkupContent(168, "\r\n                                        ");

                    builder.OpenElement(169, "td");
                    builder.AddAttribute(170, CssScope);
                    builder.OpenElement(171, "span");
                    builder.AddAttribute(172, "class", "os-badge " + StatusBadgeClassV2(row.Status));
                    builder.AddAttribute(173, CssScope);
                    builder.AddContent(174, StatusLabel(row.Status));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(175, "\r\n                                        ");

                    builder.OpenElement(176, "td");
                    builder.AddAttribute(177, CssScope);
                    // An accepted dispute always shows the fixed note even if a reviewer response
                    // exists; for other statuses the response shows when present, otherwise the
                    // cell stays empty.
                    if (row.Status == "Accepted")
                    {
                        builder.OpenElement(178, "em");
                        builder.AddAttribute(179, CssScope);
                        builder.AddContent(180, (string)L["Disputes_AcceptedNote"]);
                        builder.CloseElement();
                    }
                    else if (!string.IsNullOrEmpty(row.ReviewerResponse))
                    {
                        builder.OpenElement(181, "span");
                        builder.AddAttribute(182, "class", "reconciliation-admin__failure-reason");
                        builder.AddAttribute(183, "title", row.ReviewerResponse);
                        builder.AddAttribute(184, CssScope);
                        // Same truncation as the subject but at 80 characters, with the full
                        // response in the title attribute.
                        builder.AddContent(185, row.ReviewerResponse.Length > 80
                            ? row.ReviewerResponse.Substring(0, 80) + "…"
                            : row.ReviewerResponse);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Decides access before any API data is shown and then loads history; every early exit sets
    /// _authChecked so the page leaves its loading state.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // The anonymous path returns before the token source is created, so no history load can
        // run for it.
        if (!AuthState.IsLoggedIn || AuthState.CurrentUser is null)
        {
            _authChecked = true;
            _isAllowed = false;
            return;
        }

        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        try
        {
            // The author record is looked up by the current user's Sub value; a null result means
            // this user has no author record and is shown the not-signed-in message.
            var author = await Api.GetAuthorByUserIdAsync(AuthState.CurrentUser.Sub, ct);
            if (author is null)
            {
                _authChecked = true;
                _isAllowed = false;
                return;
            }

            // Flags are set before the history load so that its first StateHasChanged already
            // renders the form with the history in its loading state.
            _authorId = author.Id;
            _isAllowed = true;
            _authChecked = true;

            await LoadHistoryAsync();
        }
        catch (OperationCanceledException)
        {
            // navigated away mid-load
        }
        catch (Exception ex)
        {
            // Any other failure in the lookup or history load is logged and treated as denied
            // access, leaving _authorId possibly set but the form hidden.
            Logger.LogError(ex, "Profile disputes init failed.");
            _authChecked = true;
            _isAllowed = false;
        }
    }

    /// <summary>
    /// Fetches the author's disputes into _rows, showing a loading state for the duration; errors
    /// are logged and leave the previous rows in place.
    /// </summary>
    private async Task LoadHistoryAsync()
    {
        // Without a resolved author there is nothing to load, and no loading state is shown.
        if (_authorId is not int id) return;
        _loading = true;
        StateHasChanged();
        try
        {
            // The null-forgiving access relies on _authorId being set only after
            // OnInitializedAsync created the token source.
            var rows = await Api.GetAuthorDisputesAsync(id, _cts!.Token);
            // Materialized into a list so rendering can read Count and enumerate repeatedly.
            _rows = rows.ToList();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Profile disputes history load failed for {AuthorId}.", id);
        }
        finally
        {
            // Runs on success, cancellation and error alike, so the loading line never sticks.
            _loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Subject and body must contain non-whitespace text and the author must be resolved; the
    /// reference fields are optional.
    /// </summary>
    private bool CanSubmit() =>
        !string.IsNullOrWhiteSpace(_subject) &&
        !string.IsNullOrWhiteSpace(_body) &&
        _authorId.HasValue;

    private async Task SubmitAsync()
    {
        // Repeats the button's checks, since a click can arrive before the disabled state has been
        // rendered.
        if (!CanSubmit() || _submitting) return;
        _submitting = true;
        _submitFailed = false;
        _submitSucceeded = false;
        // Renders once before awaiting so the button is disabled and any earlier message is
        // cleared while the request runs.
        StateHasChanged();

        // Text that is not a valid Guid becomes null rather than an error; for example "abc" or an
        // empty field sends the dispute with no entry reference.
        Guid? refEntryId = Guid.TryParse(_referenceEntryIdRaw, out var e) ? e : (Guid?)null;
        Guid? refPayoutId = Guid.TryParse(_referencePayoutIdRaw, out var p) ? p : (Guid?)null;

        // Subject and body are trimmed, so a "  Late payout  " subject is sent as "Late payout".
        var request = new SubmitAuthorDisputeRequest(
            Subject: _subject.Trim(),
            BodyText: _body.Trim(),
            ReferenceEntryId: refEntryId,
            ReferencePayoutBatchId: refPayoutId);

        try
        {
            // A null response counts as failure; the form keeps its contents so the user can
            // retry.
            var response = await Api.SubmitAuthorDisputeAsync(_authorId!.Value, request);

            if (response is null)
            {
                _submitFailed = true;
            }
            else
            {
                _submitSucceeded = true;
                // Fields are cleared only after the API accepted the dispute.
                _subject = string.Empty;
                _body = string.Empty;
                _referenceEntryIdRaw = string.Empty;
                _referencePayoutIdRaw = string.Empty;
                // Reloads history so the new dispute appears; this also renders the form with its
                // cleared fields.
                await LoadHistoryAsync();
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, so the flag reset below still runs and the
            // form stays filled for a retry.
            Logger.LogError(ex, "Profile dispute submit failed for {AuthorId}.", _authorId);
            _submitFailed = true;
        }

        // Reached on every path through the try, re-enabling the button and showing whichever
        // message was set.
        _submitting = false;
        StateHasChanged();
    }

    /// <summary>
    /// Maps the known status values to localized text; any other value is shown unchanged.
    /// </summary>
    private string StatusLabel(string status) => status switch
    {
        "Submitted" => L["Disputes_Status_Submitted"],
        "UnderReview" => L["Disputes_Status_UnderReview"],
        "Accepted" => L["Disputes_Status_Accepted"],
        "Rejected" => L["Disputes_Status_Rejected"],
        _ => status,
    };

    /// <summary>
    /// Known statuses map to badge styles; "Submitted" and any unrecognized status both fall to the
    /// warning style.
    /// </summary>
    private static string StatusBadgeClassV2(string status) => status switch
    {
        "Accepted" => "os-badge-success",
        "Rejected" => "os-badge-error",
        "UnderReview" => "os-badge-warning",
        _ => "os-badge-warning",
    };

    /// <summary>
    /// Cancelling stops an in-flight author lookup or history load that uses the shared token; both
    /// calls tolerate a null source when the user was never signed in.
    /// </summary>
    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
