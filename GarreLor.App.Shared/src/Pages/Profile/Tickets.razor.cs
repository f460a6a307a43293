using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// "My tickets" index. Lists the caller's support tickets with
/// status chip + last-activity timestamp; each row links to the
/// full thread at <c>/profile/tickets/{id}</c>. List-first, "no
/// tickets yet" empty state, "+ New ticket" CTA.
///
/// Authed-only page; anonymous users get an inline sign-in hint. The
/// "+ New ticket" CTA links to <c>/help/contact</c>.
/// </summary>
public partial class Tickets : ComponentBase
{
    /// <summary>
    /// Non-null from the start so markup can enumerate before loading finishes.
    /// </summary>
    private IReadOnlyList<SupportTicketDto> _tickets = System.Array.Empty<SupportTicketDto>();
    /// <summary>
    /// Starts true so the first render, before the fetch completes, shows the loading state instead
    /// of the empty state.
    /// </summary>
    private bool _loading = true;

    protected override async Task OnInitializedAsync()
    {
        if (!AuthState.IsLoggedIn)
        {
            // Anonymous callers skip the fetch entirely; clearing the flag lets the sign-in hint
            // render.
            _loading = false;
            return;
        }
        _tickets = await ApiClient.GetMyTicketsAsync();
        _loading = false;
    }

    /// <summary>
    /// Unknown status strings fall through unchanged, so a new server-side status shows as its raw
    /// value rather than failing.
    /// </summary>
    private string StatusLabel(string status) => status switch
    {
        "awaiting-staff" => S["Support_Status_AwaitingStaff"].Value,
        "awaiting-user"  => S["Support_Status_AwaitingUser"].Value,
        "resolved"       => S["Support_Status_Resolved"].Value,
        "closed"         => S["Support_Status_Closed"].Value,
        _ => status,
    };
}
