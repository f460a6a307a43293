using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// Ticket thread + reply form. Breadcrumb to "My tickets" plus a
/// reference / topic / status meta row, followed by a user/staff message
/// list and a reply textarea + Submit.
/// </summary>
public partial class TicketDetail : ComponentBase
{
    [Parameter]
    public int TicketId { get; set; }

    private bool _loading = true;
    private SupportTicketDetailDto? _data;
    private string _replyText = "";
    private bool _busy;
    private string? _error;

    // Per-instance latch (not module-static) tracking the id the current
    // render is targeting. When the caller passes a different TicketId
    // after the first render, Blazor routes-in-place and reuses this
    // instance — so a once-per-process gate would stay open and skip the
    // reload. Comparing against this field closes that branch: every
    // TicketId change fires a fresh LoadAsync exactly once.
    private int? _loadedTicketId;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_loadedTicketId == TicketId) return;
        _loadedTicketId = TicketId;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _loading = true;
        await InvokeAsync(StateHasChanged);
        _ = AuthState.IsLoggedIn;
        var isLoggedIn = AuthState.IsLoggedIn;
        _data = await ApiClient.GetSupportTicketAsync(TicketId.ToString());
        if (_data is null && isLoggedIn)
        {
            Logger.LogWarning(
                "TicketDetail: ticket {TicketId} came back null for a signed-in user — " +
                "either it does not exist / is not theirs, or GetSupportTicketAsync hit a " +
                "non-2xx. See the GetSupportTicketAsync log line for the status.", TicketId);
        }
        _loading = false;
        await InvokeAsync(StateHasChanged);
    }

    private async Task Submit()
    {
        if (string.IsNullOrWhiteSpace(_replyText)) return;
        _busy = true;
        _error = null;
        try
        {
            _ = AuthState.IsLoggedIn;
            var resp = await ApiClient.AddSupportTicketMessageAsync(
                TicketId,
                new CreateSupportTicketMessageRequest(_replyText, isInternalNote: false));
            if (resp is null)
            {
                _error = S["Support_Reply_Error"].Value;
                return;
            }
            _replyText = "";
            _ = AuthState.IsLoggedIn;
            _data = await ApiClient.GetSupportTicketAsync(TicketId.ToString());
        }
        finally { _busy = false; }
    }

    private string StatusLabel(string status) => status switch
    {
        "awaiting-staff" => S["Support_Status_AwaitingStaff"].Value,
        "awaiting-user"  => S["Support_Status_AwaitingUser"].Value,
        "resolved"       => S["Support_Status_Resolved"].Value,
        "closed"         => S["Support_Status_Closed"].Value,
        _ => status,
    };
}
