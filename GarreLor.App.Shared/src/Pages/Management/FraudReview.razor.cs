/*
 * Shows operators a queue of flagged revenue reports, loaded from the API and built directly with
 * RenderTreeBuilder calls. OnInitializedAsync calls LoadAsync, which fetches rows for the current
 * status filter and sets _loading and _loadFailed. BuildPage then picks one of four views from
 * those flags and _rows: error, loading, empty or table. Changing the select and pressing retry
 * both run LoadAsync again, which first cancels any earlier request through the shared _cts.
 * Dispose cancels whatever request is still running.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.RevenueShare;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Globalization;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// Approval queue for revenue reports the anomaly detector flagged; an operator opens each report
/// from here to confirm or overturn its proposed verdict. The page is wrapped in an
/// <see cref="AuthGate"/> with the <c>Billing.Manage</c> policy. The status filter is sent to the
/// API as a status string so filtering happens at the source.
/// </summary>
[Route("/management/revenue-share/fraud-review")]
public class FraudReview : ComponentBase, IDisposable
{
    /// <summary>
    /// This value is added as a valueless attribute to every element the component emits. Scoped
    /// stylesheet rules keyed on it therefore match only this page's markup, so any new element
    /// needs it too.
    /// </summary>
    private const string CssScope = "b-91npwgancm";

    /// <summary>
    /// The icon markup already carries the scope attribute because it is injected as raw markup,
    /// where the builder cannot add attributes.
    /// </summary>
    private const string BackIconSvg =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-91npwgancm><path d=\"M19 12H5M12 5l-7 7 7 7\" b-91npwgancm></path></svg>";

    /// <summary>
    /// An empty string means no filter and matches the blank first option in the select; LoadAsync
    /// turns it into a null API argument.
    /// </summary>
    private string _statusFilter = string.Empty;
    /// <summary>
    /// Starts true so the first render, before OnInitializedAsync's fetch completes, shows the
    /// loading notice instead of an empty queue.
    /// </summary>
    private bool _loading = true;
    private bool _loadFailed;
    private List<FraudReviewItemDto> _rows = new();
    /// <summary>
    /// This source is shared by every load and by Dispose; replacing it is how a newer load
    /// abandons an older one.
    /// </summary>
    private CancellationTokenSource? _cts;

    [Inject] private IStringLocalizer<GarreLor.App.Shared.Resources.DeveloperResource> L { get; set; } = null!;
    [Inject] private ILogger<FraudReview> Logger { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The browser title is the localized page title followed by a fixed product suffix.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["FraudReview_PageTitle"].Value);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "Billing.Manage");
        builder.AddComponentParameter(6, "DeniedTestId", "management-gate-denied");
        // The page body is passed as a RenderFragment delegate, so BuildPage runs only when
        // AuthGate actually renders its child content.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    private void BuildPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "reconciliation-admin os-page");
        builder.AddAttribute(12, "data-testid", "management-fraud-review-page");
        builder.AddAttribute(13, CssScope);

        BuildHeader(builder);

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "os-page__content");
        builder.AddAttribute(62, CssScope);

        // The order of these checks matters. A failure outranks the loading flag, and loading is
        // checked before the row count so the empty notice never appears while a fetch is still
        // running.
        if (_loadFailed)
        {
            BuildLoadFailed(builder);
        }
        else if (_loading)
        {
            // Both notices share BuildNotice, which uses four sequence numbers from the given
            // start: 90–93 here and 95–98 below. The starts must stay clear of each other and of
            // the ranges used by BuildLoadFailed.
            BuildNotice(builder, 90, "reconciliation-admin__loading", "FraudReview_Loading");
        }
        else if (_rows.Count == 0)
        {
            BuildNotice(builder, 95, "reconciliation-admin__empty", "FraudReview_Empty");
        }
        else
        {
            BuildTable(builder);
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "header");
        builder.AddAttribute(21, "class", "os-page__header");
        builder.AddAttribute(22, CssScope);

        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "class", "os-page__back-btn");
        builder.AddAttribute(25, "type", "button");
        // Back navigation goes to the admin area through NavigationManager, not the browser
        // history.
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        builder.AddAttribute(27, "aria-label", L["FraudReview_BackToManagement"].Value);
        builder.AddAttribute(28, CssScope);
        builder.AddMarkupContent(29, BackIconSvg);
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "os-page__header-text");
        builder.AddAttribute(32, CssScope);
        builder.OpenElement(33, "h1");
        builder.AddAttribute(34, "class", "os-page__title");
        builder.AddAttribute(35, CssScope);
        builder.AddContent(36, L["FraudReview_PageTitle"].Value);
        builder.CloseElement();
        builder.OpenElement(37, "p");
        builder.AddAttribute(38, "class", "os-page__subtitle");
        builder.AddAttribute(39, CssScope);
        builder.AddContent(40, L["FraudReview_PageSubtitle"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "reconciliation-admin__range");
        builder.AddAttribute(43, CssScope);
        builder.OpenElement(44, "label");
        builder.AddAttribute(45, CssScope);
        builder.AddContent(46, L["FraudReview_StatusLabel"].Value);

        builder.OpenElement(47, "select");
        builder.AddAttribute(48, "class", "os-input");
        // Together with the binder below and SetUpdatesAttributeName, this makes a two-way
        // binding. The renderer knows onchange updates "value", so it keeps the DOM selection in
        // step with _statusFilter after each re-render.
        builder.AddAttribute(49, "value", BindConverter.FormatValue(_statusFilter));
        // CreateBinder hands the selected option's string to OnStatusFilterChangedAsync, which
        // stores it and reloads.
        builder.AddAttribute(50, "onchange", EventCallback.Factory.CreateBinder(this, OnStatusFilterChangedAsync, _statusFilter));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(51, CssScope);

        builder.OpenElement(52, "option");
        // The blank value is labelled Pending; choosing it clears the filter, so no status is sent
        // to the API.
        builder.AddAttribute(53, "value");
        builder.AddAttribute(54, CssScope);
        builder.AddContent(55, L["FraudReview_Status_Pending"].Value);
        builder.CloseElement();

        // Each option takes four sequence numbers: 56–59 and 70–73. These sit between the header's
        // own numbers and the error section's 75+.
        BuildStatusOption(builder, 56, "Approved", "FraudReview_Status_Approved");
        BuildStatusOption(builder, 70, "Rejected", "FraudReview_Status_Rejected");

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildStatusOption(RenderTreeBuilder builder, int sequence, string value, string labelKey)
    {
        builder.OpenElement(sequence, "option");
        builder.AddAttribute(sequence + 1, "value", value);
        builder.AddAttribute(sequence + 2, CssScope);
        builder.AddContent(sequence + 3, L[labelKey].Value);
        builder.CloseElement();
    }

    private void BuildLoadFailed(RenderTreeBuilder builder)
    {
        builder.OpenElement(75, "section");
        builder.AddAttribute(76, "class", "os-page__section reconciliation-admin__error-strip");
        builder.AddAttribute(77, "aria-live", "polite");
        builder.AddAttribute(78, CssScope);

        builder.OpenElement(79, "h2");
        builder.AddAttribute(80, "class", "os-page__section-heading");
        builder.AddAttribute(81, CssScope);
        builder.AddContent(82, L["FraudReview_LoadFailed_Title"].Value);
        builder.CloseElement();

        builder.OpenElement(83, "p");
        builder.AddAttribute(84, CssScope);
        builder.AddContent(85, L["FraudReview_LoadFailed_Body"].Value);
        builder.CloseElement();

        builder.OpenElement(86, "button");
        builder.AddAttribute(87, "class", "os-btn os-btn-outline");
        builder.AddAttribute(88, "type", "button");
        // Retry reuses the normal load path, so it also cancels any request still pending.
        builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
        // Sequence numbers jump from 89 to 100 because 90–98 belong to the loading and empty
        // notices. Positions must not collide across the mutually exclusive branches.
        builder.AddAttribute(100, CssScope);
        builder.AddContent(101, L["Admin_RetryButton"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildNotice(RenderTreeBuilder builder, int sequence, string cssClass, string textKey)
    {
        builder.OpenElement(sequence, "p");
        builder.AddAttribute(sequence + 1, "class", cssClass);
        builder.AddAttribute(sequence + 2, CssScope);
        builder.AddContent(sequence + 3, L[textKey].Value);
        builder.CloseElement();
    }

    private void BuildTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(110, "section");
        builder.AddAttribute(111, "class", "os-page__section");
        builder.AddAttribute(112, CssScope);

        builder.OpenElement(113, "h2");
        builder.AddAttribute(114, "class", "os-page__section-heading");
        builder.AddAttribute(115, CssScope);
        builder.AddContent(116, L["FraudReview_PageTitle"].Value);
        builder.CloseElement();

        builder.OpenElement(117, "table");
        builder.AddAttribute(118, "class", "reconciliation-admin__table");
        builder.AddAttribute(119, "data-testid", "admin-fraud-review-table");
        builder.AddAttribute(120, CssScope);

        builder.OpenElement(121, "thead");
        builder.AddAttribute(122, CssScope);
        builder.OpenElement(123, "tr");
        builder.AddAttribute(124, CssScope);
        // Each header cell consumes three sequence numbers, so starts are spaced five apart
        // (125–157).
        BuildHeaderCell(builder, 125, "FraudReview_TableOccurred");
        BuildHeaderCell(builder, 130, "FraudReview_TableAuthor");
        BuildHeaderCell(builder, 135, "FraudReview_TableNetwork");
        BuildHeaderCell(builder, 140, "FraudReview_TableReportedAmount");
        BuildHeaderCell(builder, 145, "FraudReview_TableCeiling");
        BuildHeaderCell(builder, 150, "FraudReview_TableStatus");
        BuildHeaderCell(builder, 155, "FraudReview_TableActions");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(160, "tbody");
        builder.AddAttribute(161, CssScope);
        // BuildRow reuses the same fixed sequence numbers (200–239) for every row. Without keys,
        // rows are diffed by position in the list.
        foreach (var item in _rows)
        {
            BuildRow(builder, item);
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildHeaderCell(RenderTreeBuilder builder, int sequence, string textKey)
    {
        builder.OpenElement(sequence, "th");
        builder.AddAttribute(sequence + 1, CssScope);
        builder.AddContent(sequence + 2, L[textKey].Value);
        builder.CloseElement();
    }

    private void BuildRow(RenderTreeBuilder builder, FraudReviewItemDto item)
    {
        builder.OpenElement(200, "tr");
        builder.AddAttribute(201, "data-testid", "admin-fraud-row");
        // The raw status string from the DTO is exposed for tests and styling, while the visible
        // badge uses the localized label.
        builder.AddAttribute(202, "data-row-status", item.Status);
        builder.AddAttribute(203, CssScope);

        builder.OpenElement(204, "td");
        builder.AddAttribute(205, CssScope);
        // The timestamp is formatted as stored, with no time-zone conversion.
        builder.AddContent(206, item.OccurredAtUtc.ToString("yyyy-MM-dd HH:mm"));
        builder.CloseElement();

        builder.OpenElement(207, "td");
        builder.AddAttribute(208, CssScope);
        builder.OpenElement(209, "a");
        builder.AddAttribute(210, "href", "/management/revenue-share/authors/" + item.AuthorId.ToString());
        builder.AddAttribute(211, CssScope);
        // A missing or empty author name falls back to the numeric id; author 42 with no name
        // shows "#42".
        builder.AddContent(212, string.IsNullOrEmpty(item.AuthorName) ? $"#{item.AuthorId}" : item.AuthorName);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(213, "td");
        builder.AddAttribute(214, CssScope);
        builder.AddContent(215, item.Network);
        builder.AddMarkupContent(216, " · ");
        builder.AddContent(217, item.Placement);
        builder.CloseElement();

        // Both amounts arrive as whole euro cents and take four sequence numbers each: 218–221 and
        // 222–225.
        BuildAmountCell(builder, 218, item.ReportedGrossEurCents);
        BuildAmountCell(builder, 222, item.CeilingEurCents);

        builder.OpenElement(226, "td");
        builder.AddAttribute(227, CssScope);
        builder.OpenElement(228, "span");
        // The badge class is the shared base class plus a status modifier from StatusBadgeClass.
        builder.AddAttribute(229, "class", "reconciliation-admin__badge " + StatusBadgeClass(item.Status));
        builder.AddAttribute(230, CssScope);
        builder.AddContent(231, StatusLabel(item.Status));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(232, "td");
        builder.AddAttribute(233, CssScope);
        builder.OpenElement(234, "a");
        builder.AddAttribute(235, "class", "os-btn os-btn-outline");
        builder.AddAttribute(236, "href", "/management/revenue-share/fraud-review/" + item.Id.ToString());
        builder.AddAttribute(237, "data-testid", "fraud-row-open");
        builder.AddAttribute(238, CssScope);
        builder.AddContent(239, L["FraudReview_OpenButton"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private static void BuildAmountCell(RenderTreeBuilder builder, int sequence, long cents)
    {
        builder.OpenElement(sequence, "td");
        builder.AddAttribute(sequence + 1, "class", "reconciliation-admin__numeric");
        builder.AddAttribute(sequence + 2, CssScope);
        builder.AddContent(sequence + 3, FormatEur(cents));
        builder.CloseElement();
    }

    private Task OnStatusFilterChangedAsync(string? value)
    {
        // A null from the binder is normalised to the empty string, so the "no filter" case has a
        // single representation.
        _statusFilter = value ?? string.Empty;
        return ReloadAsync();
    }

    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        _cts?.Cancel();
        // A fresh source is created for each load after the previous one is cancelled. An earlier
        // request that is still awaiting then ends in the OperationCanceledException branch
        // instead of overwriting _rows.
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;
        _loading = true;
        _loadFailed = false;
        // This forces a render so the loading notice appears at once, including on reloads
        // triggered by the select or retry.
        StateHasChanged();

        try
        {
            // The status filter is pushed to the API as a string value the plugin knows
            // ("Approved" | "Rejected"); the empty value sends no filter. One round-trip,
            // filter-at-source.
            var items = await Api.GetFraudReviewAsync(
                string.IsNullOrEmpty(_statusFilter) ? null : _statusFilter,
                ct).ConfigureAwait(true);
            // The result is copied into a new list, so _rows is never the object the API client
            // returned.
            _rows = [.. items];
        }
        catch (OperationCanceledException)
        {
            // page disposed or filter changed — another request is in flight already
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Fraud-review queue load failed.");
            // The previous _rows are kept; the error branch in BuildPage hides them while
            // _loadFailed is set.
            _loadFailed = true;
        }
        finally
        {
            _loading = false;
            // This runs on success, failure and cancellation alike, so the loading notice never
            // stays up after a request ends.
            StateHasChanged();
        }
    }

    private Task ReloadAsync() => LoadAsync();

    /// <summary>
    /// The three known statuses map to localized labels, and any other value is displayed exactly
    /// as received. Each LocalizedString converts implicitly to its string value.
    /// </summary>
    private string StatusLabel(string status) => status switch
    {
        "Pending" => L["FraudReview_Status_Pending"],
        "Approved" => L["FraudReview_Status_Approved"],
        "Rejected" => L["FraudReview_Status_Rejected"],
        _ => status
    };

    /// <summary>
    /// Only "Approved" gets the locked modifier; "Rejected" and any unrecognised status get the
    /// pending modifier.
    /// </summary>
    private static string StatusBadgeClass(string status) => status switch
    {
        "Approved" => "reconciliation-admin__badge--locked",
        "Rejected" => "reconciliation-admin__badge--pending",
        _ => "reconciliation-admin__badge--pending"
    };

    /// <summary>Formats an EUR-cents amount with the en-US currency format and a euro sign.</summary>
    private static string FormatEur(long cents) =>
        (cents / 100m).ToString("C", CultureInfo.GetCultureInfo("en-US")).Replace("$", "€");

    public void Dispose()
    {
        // Cancelling first lets a load still in flight stop through its cancellation branch before
        // the source is disposed.
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
