using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.RevenueShare;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// The account-closure flow, a staff surface under
/// <c>/management/revenue-share/account-closure</c>, guarded by the
/// <c>Billing.Administer</c> policy. The page loads the author's outstanding
/// balance via the drill-down endpoint, lets the admin pick a Voluntary or
/// ForCause reason, shows the positive-vs-negative balance preview, and closes
/// the account. The reason is passed through verbatim from the radio choice.
/// </summary>
[Route("/management/revenue-share/account-closure")]
public partial class AccountClosure : ComponentBase, IDisposable
{
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private ILogger<AccountClosure> Logger { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;

    private int? _authorId;
    private AdminAuthorDrillDownDto? _drillDown;

    // Default reason is "Voluntary".
    private string _reason = "Voluntary";
    private bool _looking;
    private bool _lookupFailed;
    private bool _submitting;
    private string? _resultToastKey;
    private object? _resultArgs;

    // Cancels a superseded lookup.
    private CancellationTokenSource? _cts;

    private async Task LookupAsync()
    {
        // Null, zero or negative ids never reach the API, matching the disabled lookup button.
        if (_authorId is not { } id || id <= 0) return;
        _ = AuthState.IsLoggedIn;

        // Cancelling the previous token makes a stale response end in the silent
        // OperationCanceledException branch rather than overwrite a newer lookup.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var cancellationToken = _cts.Token;

        _looking = true;
        _lookupFailed = false;
        // Clearing the balance hides the reason and confirm sections until a fresh balance
        // arrives.
        _drillDown = null;
        _resultToastKey = null;
        StateHasChanged();

        try
        {
            _drillDown = await Api.GetAdminAuthorDrillDownAsync(id, cancellationToken);
            // An unknown author comes back as null (404) or as a zeroed, name-less aggregate —
            // treat both as "not found": no balance tiles, no reason and no Confirm.
            if (_drillDown is null
                || (_drillDown.LedgerEntryCount == 0
                && _drillDown.PayoutCount == 0
                && _drillDown.AuditLogCount == 0
                && string.IsNullOrEmpty(_drillDown.AuthorName)))
            {
                _drillDown = null;
                _lookupFailed = true;
            }
        }
        catch (OperationCanceledException)
        {
            // A newer lookup superseded this one.
        }
        catch (Exception ex)
        {
            // Fail-closed: no preview is shown.
            Logger.LogError(ex, "Account-closure lookup failed for {AuthorId}.", id);
            _lookupFailed = true;
        }
        finally
        {
            _looking = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Closes the author whose balance is previewed, not whatever id the input holds by now; the
    /// confirm button only renders after a balance loaded.
    /// </summary>
    private async Task ConfirmAsync()
    {
        if (_drillDown?.AuthorId is not { } id) return;
        _ = AuthState.IsLoggedIn;

        _submitting = true;
        _resultToastKey = null;
        StateHasChanged();

        // The selected reason is sent verbatim.
        var response = await Api.CloseAuthorAccountAsync(id, new CloseAuthorAccountRequest(_reason));

        // A null response is the only failure path shown; exceptions from the call are not caught
        // here.
        if (response is null)
        {
            _resultToastKey = "Closure_FailedToast";
            // _resultArgs must be non-null, or the markup skips the result message.
            _resultArgs = string.Empty;
        }
        else
        {
            // Set before the refresh because LookupAsync clears _resultToastKey, so the toast key
            // is assigned after it returns.
            _resultArgs = FormatEur(response.AbsorbedCents);
            // Refresh the balance.
            await LookupAsync();
            _resultToastKey = "Closure_SuccessToast";
        }

        _submitting = false;
        StateHasChanged();
    }

    /// <summary>
    /// Example: 12345 cents becomes "€123.45" and -500 becomes "-€5.00", en-US layout with the
    /// dollar sign swapped.
    /// </summary>
    private static string FormatEur(long cents)
        => ((decimal)cents / 100m).ToString("C", System.Globalization.CultureInfo.GetCultureInfo("en-US"))
            .Replace("$", "€");

    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
