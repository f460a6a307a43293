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
    /// Campaign id from the route; the int constraint means non-numeric ids never reach this page.
    /// </summary>
    [Parameter] public int Id { get; set; }

    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IStringLocalizer<CampaignsResource> L { get; set; } = default!;
    [Inject] private ILogger<Detail> Logger { get; set; } = default!;

    private CampaignDetailDto? _campaign;

    private bool _loading = true;

    private IReadOnlyList<CampaignLinkStatDto> _linkStats = [];

    // Recipient list panel — paginated, filterable by status.
    private const int RecipPageSize = 50;
    private IReadOnlyList<CampaignRecipientRowDto> _recipients = [];
    private int _recipTotalCount;
    private int _recipPage = 1;
    private string _recipStatus = "";
    private bool _recipLoading;

    /// <summary>
    /// At least 1 so the pager never shows "page 1 of 0"; e.g. 101 recipients at 50 per page gives
    /// 3 pages.
    /// </summary>
    private int _recipTotalPages =>
        Math.Max(1, (int)Math.Ceiling(_recipTotalCount / (double)RecipPageSize));

    private bool _cancelling;
    private bool _sending;
    private bool _resuming;
    private bool _showSendConfirm;
    private bool _showResumeConfirm;
    private string? _message;

    /// <summary>
    /// True while any of the three actions runs, so one flag can block starting another.
    /// </summary>
    private bool _busy => _cancelling || _sending || _resuming;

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
        // Falls back to the list title until the campaign has loaded, or when it failed to load.
        builder.AddContent(2, _campaign?.Name ?? L["ListTitle"]);
        builder.AddMarkupContent(3, " — GarreLor");
    }

    private void NavigateToList() => Navigation.NavigateTo("/management/campaigns");

    private void HideResumeConfirm() => _showResumeConfirm = false;

    private void HideSendConfirm() => _showSendConfirm = false;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }
        // With the feature flag off nothing loads; loading is cleared so the page leaves its
        // loading state.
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
        _loading = true;
        StateHasChanged();
        try
        {
            _campaign = await Api.GetCampaignAsync(Id);
        }
        catch (Exception ex)
        {
            // A thrown error is logged and shown like a missing campaign; the finally block always
            // clears loading.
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
            // Runs only for a loaded campaign; the two loads run one after the other, and each
            // catches its own errors.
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
            // An empty filter is sent as null, which requests recipients of every status.
            var status = string.IsNullOrEmpty(_recipStatus) ? null : _recipStatus;
            var page = await Api.GetCampaignRecipientsAsync(Id, _recipPage, RecipPageSize, status);
            if (page is not null)
            {
                _recipients = page.Items;
                _recipTotalCount = page.TotalCount;
                // Clamps the page after the total shrinks, e.g. being on page 3 when only 60 rows
                // remain (2 pages). The page number is only corrected; rows are not fetched again.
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

    /// <summary>
    /// Changing the filter always resets to page 1, since the old page may exceed the new total.
    /// </summary>
    private async Task OnRecipFilterChanged(ChangeEventArgs e)
    {
        _recipStatus = e.Value?.ToString() ?? "";
        _recipPage = 1;
        await LoadRecipientsAsync();
    }

    private async Task PrevRecipPageAsync()
    {
        if (_recipPage <= 1) { return; }
        _recipPage--;
        await LoadRecipientsAsync();
    }

    private async Task NextRecipPageAsync()
    {
        // Uses the total from the last load; a page that failed to load counts as one page, so
        // Next does nothing.
        if (_recipPage >= _recipTotalPages) { return; }
        _recipPage++;
        await LoadRecipientsAsync();
    }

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
                // On success the whole page reloads, including link stats and recipients, so the
                // status shown stays current.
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

    private async Task ConfirmResumeAsync()
    {
        _ = AuthState.IsLoggedIn;
        _resuming = true;
        _message = null;
        StateHasChanged();
        try
        {
            var resumed = await Api.ResumeCampaignAsync(Id);
            // The dialog closes whether the result is true or false; the catch block also closes
            // it, so it never stays open after an attempt.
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
    /// A rate is a fraction from 0 to 1; for example, 0.237 gives "24%".
    /// </summary>
    private static string FormatRate(double rate) => $"{(int)Math.Round(rate * 100)}%";

    /// <summary>
    /// Unknown statuses are shown as their raw value instead of failing.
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
    /// The format uses the current culture's month names; a null value shows as a dash.
    /// </summary>
    private static string FormatTimestamp(DateTime? value) =>
        value.HasValue ? value.Value.ToString("MMM d, yyyy HH:mm") : "—";
}
