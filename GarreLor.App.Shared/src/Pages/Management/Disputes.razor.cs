/*
 * Renders an admin page that lists revenue-share author disputes behind a "Billing.Manage"
 * AuthGate, with a status filter that reloads the list from the API. BuildRenderTree wraps
 * BuildPage in the gate, and BuildPage places BuildHeader and BuildContent in separate regions.
 * BuildContent picks one of four views (error, loading, empty, table) from the _loadFailed,
 * _loading and _rows fields that LoadAsync sets. LoadAsync runs on initialisation, on a filter
 * change and on retry, and each call cancels the previous call's token source. Dispose cancels
 * whichever load is still running.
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

[Route("/management/revenue-share/disputes")]
public class Disputes : ComponentBase, IDisposable
{
    /// <summary>
    /// Attribute name added to every element so the page's scoped CSS selectors match it.
    /// </summary>
    private const string CssScope = "b-olffj5mmiw";

    /// <summary>
    /// Raw markup is inserted as-is by AddMarkupContent, so the scope attribute is written into the
    /// SVG text by hand.
    /// </summary>
    private const string BackIconSvg =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-olffj5mmiw><path d=\"M19 12H5M12 5l-7 7 7 7\" b-olffj5mmiw></path></svg>";

    /// <summary>
    /// Value is what the select posts into _statusFilter and Key is the localizer key for its
    /// label; the empty value means "no filter" and is sent to the API as null.
    /// </summary>
    private static readonly (string Value, string Key)[] StatusOptions =
    {
        ("", "Disputes_Status_Open"),
        ("Submitted", "Disputes_Status_Submitted"),
        ("UnderReview", "Disputes_Status_UnderReview"),
        ("Accepted", "Disputes_Status_Accepted"),
        ("Rejected", "Disputes_Status_Rejected")
    };

    /// <summary>
    /// Localizer keys for the header cells, in the same order as the five cells BuildRow writes.
    /// </summary>
    private static readonly string[] TableHeaderKeys =
    {
        "Disputes_TableSubmitted",
        "Disputes_TableAuthor",
        "Disputes_TableSubject",
        "Disputes_TableStatus",
        "Disputes_TableActions"
    };

    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = null!;
    [Inject] private ILogger<Disputes> Logger { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;

    /// <summary>
    /// Token source of the most recent load; it is replaced on every load and cancelled by the next
    /// load or by Dispose.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Bound to the status select; the empty string means no status filter.
    /// </summary>
    private string _statusFilter = string.Empty;
    /// <summary>
    /// Starts true so the first render, before the fetch finishes, shows the loading text instead
    /// of the empty-list message.
    /// </summary>
    private bool _loading = true;
    private bool _loadFailed;
    /// <summary>
    /// Replaced wholesale on each successful load; a failed load leaves it as it was, but
    /// BuildContent then shows the error strip instead.
    /// </summary>
    private List<AuthorDisputeDto> _rows = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The title is a sibling of AuthGate, not its child, so it is rendered whatever the gate
        // decides.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Disputes_PageTitle"].Value);
            title.AddContent(3, " — GarreLor");
        }));
        builder.CloseComponent();

        // The page body is passed as ChildContent, so whether it appears is up to AuthGate under
        // the named policy.
        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "Billing.Manage");
        builder.AddComponentParameter(6, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    private void BuildPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "reconciliation-admin os-page");
        builder.AddAttribute(2, "data-testid", "management-disputes-page");
        builder.AddAttribute(3, CssScope);

        // Regions give each helper its own sequence-number space, so BuildHeader and BuildContent
        // can restart at 0 without clashing with the numbers used here.
        builder.OpenRegion(4);
        BuildHeader(builder);
        builder.CloseRegion();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "os-page__content");
        builder.AddAttribute(7, CssScope);
        builder.OpenRegion(8);
        BuildContent(builder);
        builder.CloseRegion();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "os-page__header");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "os-page__back-btn");
        builder.AddAttribute(5, "type", "button");
        // Goes to the fixed "/admin" route rather than back through browser history.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        builder.AddAttribute(7, "aria-label", L["Disputes_BackToManagement"].Value);
        builder.AddAttribute(8, CssScope);
        builder.AddMarkupContent(9, BackIconSvg);
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "os-page__header-text");
        builder.AddAttribute(12, CssScope);
        builder.OpenElement(13, "h1");
        builder.AddAttribute(14, "class", "os-page__title");
        builder.AddAttribute(15, CssScope);
        builder.AddContent(16, L["Disputes_PageTitle"].Value);
        builder.CloseElement();
        builder.OpenElement(17, "p");
        builder.AddAttribute(18, "class", "os-page__subtitle");
        builder.AddAttribute(19, CssScope);
        builder.AddContent(20, L["Disputes_PageSubtitle"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "reconciliation-admin__range");
        builder.AddAttribute(23, CssScope);
        builder.OpenElement(24, "label");
        builder.AddAttribute(25, CssScope);
        builder.AddContent(26, L["Disputes_StatusLabel"].Value);

        builder.OpenElement(27, "select");
        builder.AddAttribute(28, "class", "os-input");
        // Together with the binder and SetUpdatesAttributeName below, this is the hand-written
        // form of @bind: FormatValue writes the current filter into the select, and the binder
        // stores the posted string.
        builder.AddAttribute(29, "value", BindConverter.FormatValue(_statusFilter));
        // A filter change reloads at once, and the reload keeps the new filter for later retries.
        builder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder<string>(this, async value =>
        {
            _statusFilter = value;
            await ReloadAsync();
        }, _statusFilter));
        // Tells the renderer that onchange updates the "value" attribute, so the DOM selection
        // stays in step with _statusFilter across re-renders.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(31, CssScope);
        // Each iteration reuses sequence numbers 32–35, which is how sequence numbers are meant to
        // be used inside a loop.
        foreach (var option in StatusOptions)
        {
            builder.OpenElement(32, "option");
            builder.AddAttribute(33, "value", option.Value);
            builder.AddAttribute(34, CssScope);
            builder.AddContent(35, L[option.Key].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        // The error view takes precedence over loading, and loading over empty, so a failed load
        // hides any rows left from an earlier success.
        if (_loadFailed)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "os-page__section reconciliation-admin__error-strip");
            builder.AddAttribute(2, "aria-live", "polite");
            builder.AddAttribute(3, CssScope);
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "os-page__section-heading");
            builder.AddAttribute(6, CssScope);
            builder.AddContent(7, L["Disputes_LoadFailed_Title"].Value);
            builder.CloseElement();
            builder.OpenElement(8, "p");
            builder.AddAttribute(9, CssScope);
            builder.AddContent(10, L["Disputes_LoadFailed_Body"].Value);
            builder.CloseElement();
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "os-btn os-btn-outline");
            builder.AddAttribute(13, "type", "button");
            // Retry reloads with whatever filter is currently selected.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
            builder.AddAttribute(15, CssScope);
            builder.AddContent(16, L["Admin_RetryButton"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_loading)
        {
            builder.OpenElement(17, "p");
            builder.AddAttribute(18, "class", "reconciliation-admin__loading");
            builder.AddAttribute(19, CssScope);
            builder.AddContent(20, L["Disputes_Loading"].Value);
            builder.CloseElement();
        }
        else if (_rows.Count == 0)
        {
            builder.OpenElement(21, "p");
            builder.AddAttribute(22, "class", "reconciliation-admin__empty");
            builder.AddAttribute(23, CssScope);
            builder.AddContent(24, L["Disputes_Empty"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(25, "section");
            builder.AddAttribute(26, "class", "os-page__section");
            // Points at the h2 below, whose fixed id "queue-heading" gives the table section its
            // accessible name.
            builder.AddAttribute(27, "aria-labelledby", "queue-heading");
            builder.AddAttribute(28, CssScope);
            builder.OpenElement(29, "h2");
            builder.AddAttribute(30, "id", "queue-heading");
            builder.AddAttribute(31, "class", "os-page__section-heading");
            builder.AddAttribute(32, CssScope);
            builder.AddContent(33, L["Disputes_PageTitle"].Value);
            builder.CloseElement();

            builder.OpenElement(34, "table");
            builder.AddAttribute(35, "class", "reconciliation-admin__table");
            builder.AddAttribute(36, "data-testid", "admin-disputes-table");
            builder.AddAttribute(37, CssScope);

            builder.OpenElement(38, "thead");
            builder.AddAttribute(39, CssScope);
            builder.OpenElement(40, "tr");
            builder.AddAttribute(41, CssScope);
            foreach (var key in TableHeaderKeys)
            {
                builder.OpenElement(42, "th");
                builder.AddAttribute(43, CssScope);
                builder.AddContent(44, L[key].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(45, "tbody");
            builder.AddAttribute(46, CssScope);
            foreach (var dispute in _rows)
            {
                // Each row gets its own region so BuildRow's numbering from 0 does not collide
                // with the sequence numbers here; rows carry no key, so they are matched by
                // position when re-rendering.
                builder.OpenRegion(47);
                BuildRow(builder, dispute);
                builder.CloseRegion();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }

    private void BuildRow(RenderTreeBuilder builder, AuthorDisputeDto dispute)
    {
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "data-testid", "admin-dispute-row");
        // Carries the raw status string, unlike the badge text, which is localized.
        builder.AddAttribute(2, "data-dispute-status", dispute.Status);
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "td");
        builder.AddAttribute(5, CssScope);
        // Shows the UTC timestamp to the minute, with no seconds and no time-zone conversion.
        builder.AddContent(6, dispute.SubmittedAtUtc.ToString("yyyy-MM-dd HH:mm"));
        builder.CloseElement();

        builder.OpenElement(7, "td");
        builder.AddAttribute(8, CssScope);
        builder.OpenElement(9, "a");
        builder.AddAttribute(10, "href", "/management/revenue-share/authors/" + dispute.AuthorId);
        builder.AddAttribute(11, CssScope);
        // A null or empty name falls back to the id, for example AuthorId 42 shows "#42".
        builder.AddContent(12, string.IsNullOrEmpty(dispute.AuthorName) ? $"#{dispute.AuthorId}" : dispute.AuthorName);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "td");
        builder.AddAttribute(14, "class", "reconciliation-admin__failure-reason");
        builder.AddAttribute(15, "title", dispute.Subject);
        builder.AddAttribute(16, CssScope);
        // Subjects over 60 characters are cut to the first 60 plus an ellipsis, so a 75-character
        // subject loses its last 15; the full text stays available in the title tooltip.
        builder.AddContent(17, dispute.Subject.Length > 60 ? dispute.Subject.Substring(0, 60) + "…" : dispute.Subject);
        builder.CloseElement();

        builder.OpenElement(18, "td");
        builder.AddAttribute(19, CssScope);
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "reconciliation-admin__badge " + StatusBadgeClass(dispute.Status));
        builder.AddAttribute(22, CssScope);
        builder.AddContent(23, StatusLabel(dispute.Status));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(24, "td");
        builder.AddAttribute(25, CssScope);
        builder.OpenElement(26, "a");
        builder.AddAttribute(27, "class", "os-btn os-btn-outline");
        builder.AddAttribute(28, "href", "/management/revenue-share/disputes/" + dispute.Id);
        builder.AddAttribute(29, "data-testid", "dispute-open-link");
        builder.AddAttribute(30, CssScope);
        builder.AddContent(31, L["Disputes_OpenButton"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The first load starts with the default empty filter, so no status is sent.
    /// </summary>
    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        // Signals the previous load's token before replacing it, so a request started by an
        // earlier filter can stop.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;
        // Re-renders before the await so the loading text shows during the fetch and a retry
        // clears the error strip at once.
        _loading = true;
        _loadFailed = false;
        StateHasChanged();
        try
        {
            var page = await Api.GetAdminDisputesAsync(
                string.IsNullOrEmpty(_statusFilter) ? null : _statusFilter, ct);
            _rows = page.ToList();
        }
        catch (OperationCanceledException) { /* superseded */ }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Admin disputes load failed.");
            _loadFailed = true;
        }
        finally
        {
            // Runs for success, failure and cancellation alike, so the loading state is always
            // cleared and the page re-rendered.
            _loading = false;
            StateHasChanged();
        }
    }

    private Task ReloadAsync() => LoadAsync();

    /// <summary>
    /// Maps the four known statuses to localized text; any other value, including an empty string,
    /// is shown unchanged.
    /// </summary>
    private string StatusLabel(string status) => status switch
    {
        "Submitted" => L["Disputes_Status_Submitted"],
        "UnderReview" => L["Disputes_Status_UnderReview"],
        "Accepted" => L["Disputes_Status_Accepted"],
        "Rejected" => L["Disputes_Status_Rejected"],
        _ => status
    };

    /// <summary>
    /// Only "Accepted" gets the locked badge class; "Rejected" and every other status get the
    /// pending class.
    /// </summary>
    private static string StatusBadgeClass(string status) => status switch
    {
        "Accepted" => "reconciliation-admin__badge--locked",
        "Rejected" => "reconciliation-admin__badge--pending",
        _ => "reconciliation-admin__badge--pending"
    };

    /// <summary>
    /// Cancels any load still running when the component is removed, then releases the token
    /// source.
    /// </summary>
    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
