/*
 * Shows one email campaign behind the Marketing.Manage gate: status, subject, timestamps and
 * counters, the actions its status allows, per-link click counts and a paged recipient list that
 * can be filtered by recipient status. Nothing is fetched until the first render.
 * OnAfterRenderAsync then calls LoadAsync, which fetches the campaign and, only if that succeeds,
 * the link stats and then a recipient page. The unschedule, send and resume handlers call the API
 * and rerun LoadAsync on success, or set a message on failure. Render methods only read fields
 * that these handlers and loaders set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs.Campaigns;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Pages.Management.Campaigns;

[Route("/management/campaigns/{Id:int}")]
public partial class Detail : ComponentBase
{
    /// <summary>
    /// Campaign id from the route. The {Id:int} constraint lets only integer segments reach this
    /// page. It is used for every API call and for the edit link.
    /// </summary>
    [Parameter] public int Id { get; set; }

    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IStringLocalizer<CampaignsResource> L { get; set; } = default!;
    [Inject] private ILogger<Detail> Logger { get; set; } = default!;

    /// <summary>
    /// Null both before the first load finishes and after a failed load. _loading is what lets
    /// RenderGateContent tell the two apart.
    /// </summary>
    private CampaignDetailDto? _campaign;

    /// <summary>
    /// Starts true so the first render shows the loading text rather than the failed-load notice,
    /// because OnAfterRenderAsync has not fetched anything yet.
    /// </summary>
    private bool _loading = true;

    /// <summary>
    /// Per-link click rows. They are fetched only once the campaign itself has loaded, and they are
    /// replaced by an empty list when their load fails.
    /// </summary>
    private IReadOnlyList<CampaignLinkStatDto> _linkStats = [];

    // Recipient list panel — paginated, filterable by status.
    private const int RecipPageSize = 50;
    /// <summary>
    /// Rows of the current recipient page, taken from the last GetCampaignRecipientsAsync result.
    /// They are reset to empty when a load fails or returns null.
    /// </summary>
    private IReadOnlyList<CampaignRecipientRowDto> _recipients = [];
    /// <summary>
    /// Total across all pages for the current filter. It drives _recipTotalPages and so the pager
    /// text and bounds.
    /// </summary>
    private int _recipTotalCount;
    /// <summary>
    /// One-based page number. It is reset to 1 when the filter changes and is kept within
    /// 1.._recipTotalPages by the pager handlers and by the clamp in LoadRecipientsAsync.
    /// </summary>
    private int _recipPage = 1;
    /// <summary>
    /// Selected recipient status. The empty string is the all-statuses option and is sent to the
    /// API as null.
    /// </summary>
    private string _recipStatus = "";
    /// <summary>
    /// True while a recipient page is being fetched. It swaps the table for the loading text and
    /// feeds both pager buttons' flags.
    /// </summary>
    private bool _recipLoading;

    /// <summary>
    /// Never below one page, so an empty list reads 1 / 1 rather than 1 / 0. Example: 120
    /// recipients at 50 per page give Ceiling(2.4) = 3 pages, and 0 recipients give Max(1, 0) = 1.
    /// </summary>
    private int _recipTotalPages =>
        Math.Max(1, (int)Math.Ceiling(_recipTotalCount / (double)RecipPageSize));

    /// <summary>
    /// One flag per action. Each is set for the length of its API call and cleared in that
    /// handler's finally block.
    /// </summary>
    private bool _cancelling;
    private bool _sending;
    private bool _resuming;
    /// <summary>
    /// Dialog visibility. The send and resume buttons only open a dialog, and the API call is made
    /// from the dialog's OnConfirm.
    /// </summary>
    private bool _showSendConfirm;
    private bool _showResumeConfirm;
    /// <summary>
    /// Failure text shown under the action buttons. Each action clears it when it starts, so only
    /// the latest outcome is visible.
    /// </summary>
    private string? _message;

    /// <summary>
    /// Passed to every action button, so the same flag applies to all of them while any one of
    /// unschedule, send or resume is running.
    /// </summary>
    private bool _busy => _cancelling || _sending || _resuming;

    /// <summary>
    /// The top-level tree is just the browser title plus an AuthGate requiring Marketing.Manage.
    /// All page content is the gate's child fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderTitle);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n");
        builder.OpenComponent<AuthGate>(5);
        builder.AddComponentParameter(6, "Policy", "Marketing.Manage");
        builder.AddComponentParameter(7, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderGateContent);
        builder.CloseComponent();
    }

    private void RenderTitle(RenderTreeBuilder builder)
    {
        // Falls back to the list title while the campaign is not yet loaded or failed to load.
        builder.AddContent(2, _campaign?.Name ?? L["ListTitle"]);
        builder.AddMarkupContent(3, " — GarreLor");
    }

    /// <summary>
    /// The page inside the gate: back link and heading, then the flag-off notice, the loading or
    /// not-found state, or the campaign's meta panel, actions, link stats and recipient list, and
    /// the send/resume confirmations.
    /// </summary>
    private void RenderGateContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "campaign-detail os-page");
        builder.AddAttribute(2, "data-testid", "campaign-detail-page");

        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "campaign-detail__header");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "os-page__back-btn");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToList));
        builder.AddAttribute(9, "aria-label", L["Edit_BackToList"].Value);
        builder.AddMarkupContent(10,
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" " +
            "viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" " +
            "stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" " +
            "aria-hidden=\"true\"><path d=\"M19 12H5M12 5l-7 7 7 7\"></path></svg>");
        builder.CloseElement();
        // The heading uses the same fallback as the browser title, so both switch to the campaign
        // name once LoadAsync succeeds.
        Edit.AddText(builder, 11, "h1", "campaign-detail__title", _campaign?.Name ?? L["ListTitle"].Value, "campaign-detail-title");
        builder.CloseElement();

        // Same order as the list and edit pages: the flag first, then loading, then not found.
        if (!Flags.EmailCampaignsEnabled)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "campaign-detail__notice");
            builder.AddAttribute(14, "data-testid", "campaigns-disabled");
            Edit.AddText(builder, 15, "h2", "campaign-detail__notice-title", L["Disabled_Title"]);
            Edit.AddText(builder, 16, "p", null, L["Disabled_Body"]);
            builder.CloseElement();
        }
        else if (_loading)
        {
            Edit.AddText(builder, 17, "p", "campaign-detail__loading", L["Loading"]);
        }
        else if (_campaign is null)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "campaign-detail__notice");
            builder.AddAttribute(20, "data-testid", "campaign-detail-load-failed");
            Edit.AddText(builder, 21, "p", null, L["LoadFailed"]);
            // Retry reruns the whole LoadAsync, which also fetches link stats and recipients if
            // the campaign now loads.
            Edit.AddButton(builder, 22, "os-btn os-btn-outline", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync), L["Retry"]);
            builder.CloseElement();
        }
        else
        {
            // The region gives RenderCampaign its own sequence-number space, so its numbers
            // starting at 0 cannot collide with those used in this method.
            builder.OpenRegion(23);
            RenderCampaign(builder, _campaign);
            builder.CloseRegion();
        }

        builder.CloseElement();

        // The dialogs are emitted after the page div closes, and their visibility depends only on
        // their flag, not on which state branch rendered above.
        if (_showSendConfirm)
        {
            builder.OpenComponent<ConfirmDialog>(30);
            builder.AddComponentParameter(31, "IsVisible", true);
            builder.AddComponentParameter(32, "Title", L["Confirm_SendTitle"].Value);
            builder.AddComponentParameter(33, "Message", L["Confirm_Send"].Value);
            // While the send call runs, the confirm button shows the sending label. The dialog
            // stays open until SendCampaignAsync returns or throws.
            builder.AddComponentParameter(34, "ConfirmText", _sending ? L["Btn_Sending"].Value : L["Btn_Send"].Value);
            builder.AddComponentParameter(35, "CancelText", L["Confirm_Cancel"].Value);
            builder.AddComponentParameter(36, "OnConfirm", EventCallback.Factory.Create(this, ConfirmSendNowAsync));
            builder.AddComponentParameter(37, "OnCancel", EventCallback.Factory.Create(this, HideSendConfirm));
            builder.CloseComponent();
        }

        if (_showResumeConfirm)
        {
            builder.OpenComponent<ConfirmDialog>(40);
            builder.AddComponentParameter(41, "IsVisible", true);
            builder.AddComponentParameter(42, "Title", L["Confirm_ResumeTitle"].Value);
            builder.AddComponentParameter(43, "Message", L["Confirm_Resume"].Value);
            builder.AddComponentParameter(44, "ConfirmText", L["Btn_Resume"].Value);
            builder.AddComponentParameter(45, "CancelText", L["Confirm_Cancel"].Value);
            builder.AddComponentParameter(46, "OnConfirm", EventCallback.Factory.Create(this, ConfirmResumeAsync));
            builder.AddComponentParameter(47, "OnCancel", EventCallback.Factory.Create(this, HideResumeConfirm));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Receives the campaign already checked non-null by RenderGateContent. All counts and rates
    /// come from its Stats object.
    /// </summary>
    private void RenderCampaign(RenderTreeBuilder builder, CampaignDetailDto campaign)
    {
        var stats = campaign.Stats;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "campaign-detail__meta");
        builder.AddAttribute(2, "data-testid", "campaign-detail-meta");
        // StatusLabel localizes only exact status spellings. Any other value is shown as received.
        Edit.AddText(builder, 3, "span", "campaign-detail__status", StatusLabel(campaign.Status), "campaign-detail-status");
        Edit.AddText(builder, 4, "p", "campaign-detail__subject", campaign.Subject);
        builder.OpenElement(5, "dl");
        builder.AddAttribute(6, "class", "campaign-detail__facts");
        // Each fact gets its own outer sequence number, and AddFact opens a region with it, so
        // every dt/dd pair can reuse the inner numbers 0 to 3.
        AddFact(builder, 7, L["Detail_CreatedAt"], FormatTimestamp(campaign.CreatedAt));
        AddFact(builder, 8, L["Detail_ScheduledAt"], FormatTimestamp(campaign.ScheduledAt));
        AddFact(builder, 9, L["Detail_SentStartedAt"], FormatTimestamp(campaign.SentStartedAt));
        AddFact(builder, 10, L["Detail_SentCompletedAt"], FormatTimestamp(campaign.SentCompletedAt));
        // Counts are printed with a plain ToString. The two rates go through FormatRate instead.
        AddFact(builder, 11, L["Col_Recipients"], stats.RecipientCount.ToString());
        AddFact(builder, 12, L["Col_Sent"], stats.SentCount.ToString());
        AddFact(builder, 13, L["Detail_Failed"], stats.FailedCount.ToString());
        AddFact(builder, 14, L["Col_OpenRate"], FormatRate(stats.OpenRate));
        AddFact(builder, 15, L["Col_ClickRate"], FormatRate(stats.ClickRate));
        AddFact(builder, 16, L["Detail_Unsubscribes"], stats.UnsubscribeCount.ToString());
        builder.CloseElement();
        builder.CloseElement();

        // Actions follow the status: a draft is edited or sent, a scheduled campaign can be sent
        // now or have its schedule cleared, a failed send can be resumed.
        bool Is(string status) => string.Equals(campaign.Status, status, StringComparison.OrdinalIgnoreCase);
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "campaign-detail__actions");
        // Draft shows Edit and Send, Scheduled shows Send and Unschedule, and Failed shows Resume.
        // Any other status, such as Sending, Sent or Cancelled, leaves the actions div empty. Is
        // ignores case, while StatusLabel does not.
        if (Is("Draft"))
        {
            builder.OpenElement(22, "a");
            builder.AddAttribute(23, "class", "os-btn os-btn-outline");
            builder.AddAttribute(24, "href", $"/management/campaigns/{Id}/edit");
            builder.AddContent(25, L["Action_Edit"].Value);
            builder.CloseElement();
        }
        if (Is("Draft") || Is("Scheduled"))
        {
            // Send only opens the confirmation dialog. Its label switches to the sending text
            // while ConfirmSendNowAsync runs.
            Edit.AddButton(builder, 26, "os-btn os-btn-primary", EventCallback.Factory.Create<MouseEventArgs>(this, ShowSendConfirm),
                _sending ? L["Btn_Sending"] : L["Btn_Send"], _busy, "campaign-detail-send");
        }
        if (Is("Scheduled"))
        {
            // Unschedule has no confirmation and calls CancelScheduleAsync directly.
            Edit.AddButton(builder, 27, "os-btn os-btn-outline", EventCallback.Factory.Create<MouseEventArgs>(this, CancelScheduleAsync),
                L["Schedule_Cancel"], _busy, "campaign-detail-unschedule");
        }
        if (Is("Failed"))
        {
            Edit.AddButton(builder, 28, "os-btn os-btn-outline", EventCallback.Factory.Create<MouseEventArgs>(this, ShowResumeConfirm),
                L["Btn_Resume"], _busy, "campaign-detail-resume");
        }
        builder.CloseElement();

        // Present only after a failed action, because every action clears the message when it
        // starts.
        if (!string.IsNullOrEmpty(_message))
        {
            Edit.AddText(builder, 29, "p", "campaign-detail__message", _message, "campaign-detail-message");
        }

        builder.OpenElement(30, "section");
        builder.AddAttribute(31, "class", "campaign-detail__links");
        Edit.AddText(builder, 32, "h2", "campaign-detail__section-title", L["Detail_LinksHeading"]);
        // The same empty text covers both cases: the API returned no rows, or the load failed and
        // the list was emptied.
        if (_linkStats.Count == 0)
        {
            Edit.AddText(builder, 33, "p", "campaign-detail__empty", L["Detail_LinksEmpty"]);
        }
        else
        {
            builder.OpenElement(34, "table");
            builder.AddAttribute(35, "class", "campaign-detail__table");
            builder.OpenElement(36, "thead");
            builder.OpenElement(37, "tr");
            Edit.AddText(builder, 38, "th", null, L["Detail_Col_Url"]);
            Edit.AddText(builder, 39, "th", null, L["Detail_Col_TotalClicks"]);
            Edit.AddText(builder, 40, "th", null, L["Detail_Col_UniqueClicks"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(41, "tbody");
            // Every row reuses sequence numbers 42 to 45, so rows are diffed by position.
            foreach (var link in _linkStats)
            {
                builder.OpenElement(42, "tr");
                Edit.AddText(builder, 43, "td", "campaign-detail__url", link.Url);
                Edit.AddText(builder, 44, "td", null, link.TotalClicks.ToString());
                Edit.AddText(builder, 45, "td", null, link.UniqueClicks.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenRegion(50);
        RenderRecipients(builder);
        builder.CloseRegion();
    }

    /// <summary>
    /// The filter and pager are always rendered. Only the middle part switches between the loading
    /// text, the empty text and the table.
    /// </summary>
    private void RenderRecipients(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "campaign-detail__recipients");
        Edit.AddText(builder, 2, "h2", "campaign-detail__section-title", L["Detail_RecipientsHeading"]);

        builder.OpenElement(3, "select");
        builder.AddAttribute(4, "class", "os-input campaign-detail__filter");
        builder.AddAttribute(5, "data-testid", "campaign-recipient-filter");
        // value is one-way from _recipStatus. Changes come back only through onchange, where
        // OnRecipFilterChanged stores them.
        builder.AddAttribute(6, "value", _recipStatus);
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnRecipFilterChanged));
        // The empty value means all statuses. The four other option values are the raw status
        // strings, passed unchanged as the API filter and labelled through RecipientStatusLabel.
        AddOption(builder, 8, "", L["RStatus_All"]);
        AddOption(builder, 9, "Sent", RecipientStatusLabel("Sent"));
        AddOption(builder, 10, "Failed", RecipientStatusLabel("Failed"));
        AddOption(builder, 11, "Pending", RecipientStatusLabel("Pending"));
        AddOption(builder, 12, "Suppressed", RecipientStatusLabel("Suppressed"));
        builder.CloseElement();

        if (_recipLoading)
        {
            Edit.AddText(builder, 13, "p", "campaign-detail__loading", L["Loading"]);
        }
        else if (_recipients.Count == 0)
        {
            Edit.AddText(builder, 14, "p", "campaign-detail__empty", L["Detail_RecipientsEmpty"], "campaign-recipients-empty");
        }
        else
        {
            builder.OpenElement(15, "table");
            builder.AddAttribute(16, "class", "campaign-detail__table");
            builder.OpenElement(17, "thead");
            builder.OpenElement(18, "tr");
            Edit.AddText(builder, 19, "th", null, L["Detail_Col_Email"]);
            Edit.AddText(builder, 20, "th", null, L["Detail_Col_Name"]);
            Edit.AddText(builder, 21, "th", null, L["Col_Status"]);
            Edit.AddText(builder, 22, "th", null, L["Detail_Col_SentAt"]);
            Edit.AddText(builder, 23, "th", null, L["Detail_Col_OpenedAt"]);
            Edit.AddText(builder, 24, "th", null, L["Detail_Col_ClickedAt"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(25, "tbody");
            // A missing name shows a dash, and FormatTimestamp dashes null timestamps the same
            // way.
            foreach (var r in _recipients)
            {
                builder.OpenElement(26, "tr");
                builder.AddAttribute(27, "data-testid", "campaign-recipient-row");
                Edit.AddText(builder, 28, "td", null, r.Email);
                Edit.AddText(builder, 29, "td", null, r.Name ?? "—");
                Edit.AddText(builder, 30, "td", null, RecipientStatusLabel(r.Status));
                Edit.AddText(builder, 31, "td", null, FormatTimestamp(r.SentAt));
                Edit.AddText(builder, 32, "td", null, FormatTimestamp(r.OpenedAt));
                Edit.AddText(builder, 33, "td", null, FormatTimestamp(r.ClickedAt));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "campaign-detail__pager");
        // Each pager button's flag is true while a page loads or at the edge it would move past.
        // PrevRecipPageAsync and NextRecipPageAsync recheck the bounds themselves.
        Edit.AddButton(builder, 42, "os-btn os-btn-outline", EventCallback.Factory.Create<MouseEventArgs>(this, PrevRecipPageAsync),
            L["Pager_Prev"], _recipLoading || _recipPage <= 1, "campaign-recipients-prev");
        // Example: page 2 with 120 recipients reads 2 / 3.
        Edit.AddText(builder, 43, "span", "campaign-detail__page", $"{_recipPage} / {_recipTotalPages}");
        Edit.AddButton(builder, 44, "os-btn os-btn-outline", EventCallback.Factory.Create<MouseEventArgs>(this, NextRecipPageAsync),
            L["Pager_Next"], _recipLoading || _recipPage >= _recipTotalPages, "campaign-recipients-next");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps the dt/dd pair in a region opened with the caller's sequence number, so many facts can
    /// share the inner numbers 0 to 3.
    /// </summary>
    private static void AddFact(RenderTreeBuilder builder, int sequence, string label, string value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "dt");
        builder.AddContent(1, label);
        builder.CloseElement();
        builder.OpenElement(2, "dd");
        builder.AddContent(3, value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Uses the same region pattern as AddFact, so every option can reuse inner numbers 0 to 2.
    /// </summary>
    private static void AddOption(RenderTreeBuilder builder, int sequence, string value, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "option");
        builder.AddAttribute(1, "value", value);
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void NavigateToList() => Navigation.NavigateTo("/management/campaigns");

    /// <summary>
    /// Dismissing a dialog only clears its flag. No API call is made and the message is left
    /// unchanged.
    /// </summary>
    private void HideResumeConfirm() => _showResumeConfirm = false;

    private void HideSendConfirm() => _showSendConfirm = false;

    /// <summary>
    /// Loading waits for the first render, so the loading state paints before any request, and
    /// later renders do nothing here. With the flag off, no API call is made and only _loading is
    /// cleared, although the flag notice already takes precedence in RenderGateContent.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }
        if (!Flags.EmailCampaignsEnabled)
        {
            _loading = false;
            StateHasChanged();
            return;
        }
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        // This is also set on reloads after a successful action, so the whole body swaps to the
        // loading text until the campaign is fetched again.
        _loading = true;
        StateHasChanged();
        try
        {
            // Any exception is handled like a missing campaign. _campaign becomes null, so the
            // failed-load notice with Retry is shown.
            _campaign = await Api.GetCampaignAsync(Id);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign detail load failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _campaign = null;
        }
        finally
        {
            _loading = false;
            StateHasChanged();
        }

        // Link stats load after the meta panel so a slow tracking aggregate never gates
        // the rest of the page. Failures degrade to an empty list rather than blanking
        // the whole detail view.
        if (_campaign is not null)
        {
            // Recipients start only after link stats finish. Neither call resets _recipPage or
            // _recipStatus, so a reload after an action keeps the current filter and page.
            await LoadLinkStatsAsync();
            await LoadRecipientsAsync();
        }
    }

    private async Task LoadLinkStatsAsync()
    {
        _ = AuthState.IsLoggedIn;
        try
        {
            _linkStats = await Api.GetCampaignLinkStatsAsync(Id, 20);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign link-stats load failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _linkStats = [];
        }
        finally
        {
            // Re-renders on success and on failure, so either the table or the empty text replaces
            // the previous state.
            StateHasChanged();
        }
    }

    private async Task LoadRecipientsAsync()
    {
        _ = AuthState.IsLoggedIn;
        _recipLoading = true;
        StateHasChanged();
        try
        {
            var status = string.IsNullOrEmpty(_recipStatus) ? null : _recipStatus;
            var page = await Api.GetCampaignRecipientsAsync(Id, _recipPage, RecipPageSize, status);
            // A null page is handled the same way as a failure: empty rows and a zero total, which
            // gives one page.
            if (page is not null)
            {
                _recipients = page.Items;
                _recipTotalCount = page.TotalCount;
                // Pulls the page number back when the total has shrunk. Example: on page 3, a
                // TotalCount of 60 gives _recipTotalPages = 2, so _recipPage becomes 2.
                if (_recipPage > _recipTotalPages) { _recipPage = _recipTotalPages; }
            }
            else
            {
                _recipients = [];
                _recipTotalCount = 0;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign recipients load failed id={Id} page={Page} sub={Sub}", Id, _recipPage, AuthState.CurrentUser?.Sub);
            _recipients = [];
            _recipTotalCount = 0;
        }
        finally
        {
            _recipLoading = false;
            StateHasChanged();
        }
    }

    private async Task OnRecipFilterChanged(ChangeEventArgs e)
    {
        // A null value falls back to the all option. The page resets to 1 because the previous
        // page number may not exist under the new filter.
        _recipStatus = e.Value?.ToString() ?? "";
        _recipPage = 1;
        await LoadRecipientsAsync();
    }

    private async Task PrevRecipPageAsync()
    {
        // Repeats the pager's own condition, so a click at the edge cannot move the page out of
        // range.
        if (_recipPage <= 1) { return; }
        _recipPage--;
        await LoadRecipientsAsync();
    }

    /// <summary>
    /// Bounded by _recipTotalPages, which comes from the last loaded TotalCount.
    /// </summary>
    private async Task NextRecipPageAsync()
    {
        if (_recipPage >= _recipTotalPages) { return; }
        _recipPage++;
        await LoadRecipientsAsync();
    }

    /// <summary>
    /// A true result reloads the whole campaign, so status, facts and available actions reflect the
    /// change. A false result or an exception shows the unschedule-failed message instead.
    /// </summary>
    private async Task CancelScheduleAsync()
    {
        _ = AuthState.IsLoggedIn;
        _cancelling = true;
        _message = null;
        StateHasChanged();
        try
        {
            var unscheduled = await Api.UnscheduleCampaignAsync(Id);
            if (unscheduled)
            {
                await LoadAsync();   // reload metadata
            }
            else
            {
                _message = L["Schedule_CancelFailed"];
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign unschedule failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _message = L["Schedule_CancelFailed"];
        }
        finally
        {
            _cancelling = false;
            StateHasChanged();
        }
    }

    private void ShowSendConfirm() => _showSendConfirm = true;

    private void ShowResumeConfirm() => _showResumeConfirm = true;

    /// <summary>
    /// Called from the resume dialog's OnConfirm. The dialog closes once the API answers, before
    /// the reload on success or alongside the failure message otherwise.
    /// </summary>
    private async Task ConfirmResumeAsync()
    {
        _ = AuthState.IsLoggedIn;
        _resuming = true;
        _message = null;
        StateHasChanged();
        try
        {
            var resumed = await Api.ResumeCampaignAsync(Id);
            _showResumeConfirm = false;
            if (resumed)
            {
                await LoadAsync();
            }
            else
            {
                _message = L["Msg_ResumeFailed"];
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign resume failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _message = L["Msg_ResumeFailed"];
            _showResumeConfirm = false;
        }
        finally
        {
            _resuming = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Follows the same steps as ConfirmResumeAsync but calls SendCampaignAsync. The dialog stays
    /// up during the call with the sending label, then closes before the reload or the failure
    /// message.
    /// </summary>
    private async Task ConfirmSendNowAsync()
    {
        _ = AuthState.IsLoggedIn;
        _sending = true;
        _message = null;
        StateHasChanged();
        try
        {
            var sent = await Api.SendCampaignAsync(Id);
            _showSendConfirm = false;
            if (sent)
            {
                await LoadAsync();   // reload metadata
            }
            else
            {
                _message = L["Msg_SendFailed"];
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign send-now failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _message = L["Msg_SendFailed"];
            _showSendConfirm = false;
        }
        finally
        {
            _sending = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Exact, case-sensitive match on the API status string. Unknown statuses fall through and are
    /// shown unlocalized.
    /// </summary>
    private string StatusLabel(string status) => status switch
    {
        "Draft" => L["Status_Draft"],
        "Scheduled" => L["Status_Scheduled"],
        "Sending" => L["Status_Sending"],
        "Sent" => L["Status_Sent"],
        "Failed" => L["Status_Failed"],
        "Cancelled" => L["Status_Cancelled"],
        _ => status,
    };

    /// <summary>
    /// Turns a fraction into a whole percentage. Example: 0.256 gives 25.6, which rounds to 26 and
    /// shows 26%. Math.Round rounds midpoints to even, so 0.125 gives 12%.
    /// </summary>
    private static string FormatRate(double rate) => $"{(int)Math.Round(rate * 100)}%";

    /// <summary>
    /// Same pattern as StatusLabel: exact matches are localized, and anything else is shown raw.
    /// </summary>
    private string RecipientStatusLabel(string status) => status switch
    {
        "Sent" => L["RStatus_Sent"],
        "Failed" => L["RStatus_Failed"],
        "Pending" => L["RStatus_Pending"],
        "Suppressed" => L["RStatus_Suppressed"],
        _ => status,
    };

    /// <summary>
    /// Null shows a dash. Otherwise the value is formatted as stored, with the current culture's
    /// month abbreviation and a 24-hour clock.
    /// </summary>
    private static string FormatTimestamp(DateTime? value) =>
        value.HasValue ? value.Value.ToString("MMM d, yyyy HH:mm") : "—";
}
