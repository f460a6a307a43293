/*
 * Collects a handle and app password in a modal dialog and sends them to the API for the given
 * connection. The dialog is opened through a JS helper after the first render. On submit, both
 * fields are trimmed and passed to the connect call. Success closes the dialog and then notifies
 * the parent; failure sets a localized error and leaves the dialog open.
 */
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Social;

namespace GarreLor.App.Shared.Pages.Management.Components;

/// <summary>
/// Modal that collects Bluesky handle + app-password and posts them to the
/// API. On verify failure shows inline error and stays open; on success
/// fires OnConnected and closes.
/// </summary>
public partial class BlueskyConnectModal : ComponentBase
{
    [Parameter][EditorRequired] public SocialConnectionDto Connection { get; set; } = null!;
    [Parameter] public EventCallback OnConnected { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    [Inject] private IGarreLorApiClient Api { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IStringLocalizer<SocialResource> L { get; set; } = null!;

    private ElementReference _dialog;
    private FormModel _form = new();
    private string? _error;
    private bool _busy;

    /// <summary>
    /// Showing waits for firstRender because _dialog only refers to the rendered element once the
    /// first render has happened.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await Js.InvokeVoidAsync("garrelorDialog.show", _dialog);
        }
    }

    [Inject] private IAuthState AuthState { get; set; } = null!;

    private async Task SubmitAsync()
    {
        _error = null;
        // _busy stays true while the API call is pending and is cleared as soon as it returns,
        // whatever the result.
        _busy = true;
        _ = AuthState.IsLoggedIn;

        // A null field becomes empty before trimming, so "  alice  " is sent as "alice" and
        // whitespace-only input is sent as "".
        var handle = (_form.Identifier ?? string.Empty).Trim();
        var password = (_form.AppPassword ?? string.Empty).Trim();

        var ok = await Api.ConnectBlueskyAsync(Connection.Id, handle, password);

        _busy = false;
        if (ok)
        {
            // The dialog is closed before OnConnected is invoked, so the callback runs after the
            // close call has finished.
            await Js.InvokeVoidAsync("garrelorDialog.close", _dialog);
            await OnConnected.InvokeAsync();
        }
        else
        {
            _error = L["Bluesky_Modal_VerifyFailed"];
            // Requests a rerender so the new error text is shown inside the still-open dialog.
            StateHasChanged();
        }
    }

    private sealed class FormModel
    {
        public string? Identifier { get; set; }
        public string? AppPassword { get; set; }
    }
}
