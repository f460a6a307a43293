/*
 * A developer page that sends a test push notification to the signed-in user, to one email address
 * or to all users, and shows the outcome. Each handler checks title and body, then passes a send
 * call to DispatchAsync. DispatchAsync marks the page busy, awaits the call, and turns the result
 * or exception into a localized message and a success flag. BuildDto reads the fields when the
 * call runs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.DeveloperPages;

[Route("/developer/push-test")]
public partial class PushTest : ComponentBase
{
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;

    private string _title = string.Empty;
    private string _body = string.Empty;
    private string _targetEmail = string.Empty;
    private bool _busy;
    /// <summary>
    /// Shows which send is running and resets to None when it ends.
    /// </summary>
    private BusyMode _busyMode;
    private string? _resultMessage;
    private bool _resultOk;

    private enum BusyMode { None, Self, Email, All }

    private async Task HandleSendSelfAsync()
    {
        if (!ValidateLocal()) return;
        await DispatchAsync(BusyMode.Self,
            () => ApiClient.SendPushTestToSelfAsync(BuildDto()));
    }

    private async Task HandleSendEmailAsync()
    {
        if (!ValidateLocal()) return;
        // The email is required only on this path, while BuildDto sends a null target when the
        // field is blank, so "   " becomes null.
        if (string.IsNullOrWhiteSpace(_targetEmail))
        {
            _resultMessage = L["Developer_PushTest_ResultMissingEmail"];
            _resultOk = false;
            return;
        }
        // A null API result for this send shows the user-not-found text instead of the generic
        // rejection.
        await DispatchAsync(BusyMode.Email,
            () => ApiClient.SendPushTestToEmailAsync(BuildDto()),
            on404: L["Developer_PushTest_ResultUserNotFound"]);
    }

    private async Task HandleSendAllAsync()
    {
        if (!ValidateLocal()) return;
        await DispatchAsync(BusyMode.All,
            () => ApiClient.SendPushTestToAllAsync(BuildDto()));
    }

    private bool ValidateLocal()
    {
        if (string.IsNullOrWhiteSpace(_title) || string.IsNullOrWhiteSpace(_body))
        {
            _resultMessage = L["Developer_PushTest_ResultValidation"];
            _resultOk = false;
            // Requests a re-render so the validation message appears even though no send starts.
            StateHasChanged();
            return false;
        }
        return true;
    }

    private PushTestRequestDto BuildDto()
        => new(_title.Trim(), _body.Trim(),
               string.IsNullOrWhiteSpace(_targetEmail) ? null : _targetEmail.Trim());

    private async Task DispatchAsync(
        BusyMode mode,
        Func<Task<PushTestResultDto?>> action,
        string? on404 = null)
    {
        _ = AuthState.IsLoggedIn;
        _busy = true;
        _busyMode = mode;
        _resultMessage = null;
        // Re-renders before awaiting so the busy state and cleared message appear during the call.
        StateHasChanged();

        try
        {
            var result = await action();
            if (result is null)
            {
                _resultMessage = on404 ?? L["Developer_PushTest_ResultRejected", "non-success"];
                _resultOk = false;
                return;
            }

            if (result.Accepted)
            {
                // Recipients fills the accepted template; for example, 3 recipients gives the
                // accepted text with 3.
                _resultMessage = string.Format(L["Developer_PushTest_ResultAccepted"].Value, result.Recipients);
                _resultOk = true;
            }
            else
            {
                // A blank Detail is shown as "unknown".
                _resultMessage = string.Format(
                    L["Developer_PushTest_ResultRejected"].Value,
                    string.IsNullOrWhiteSpace(result.Detail) ? "unknown" : result.Detail);
                _resultOk = false;
            }
        }
        catch (Exception ex)
        {
            // Exceptions become a rejected message with the exception text and are not rethrown.
            _resultMessage = string.Format(L["Developer_PushTest_ResultRejected"].Value, ex.Message);
            _resultOk = false;
        }
        finally
        {
            // Finally also runs after the early return for a null result, so busy state is cleared
            // on every path.
            _busy = false;
            _busyMode = BusyMode.None;
            StateHasChanged();
        }
    }
}
