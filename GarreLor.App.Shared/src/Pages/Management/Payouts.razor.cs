/*
 * Loads admin payout batch rows from the API for a look-back window of months and an optional
 * status filter, then offers helpers for display: collapsing retry chains to their latest batch,
 * mapping statuses to localized labels and badge classes, and formatting cent amounts. LoadAsync
 * is the one fetch path, used at startup and on reload, and it shares a cancellation source with
 * Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.RevenueShare;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// Ledger monitoring page for revenue-share payout batches.
/// Gated on Billing.Administer.
/// Status filter + retry chain + failure-reason column.
/// </summary>
[Route("/management/revenue-share/payouts")]
public partial class Payouts : ComponentBase, IDisposable
{
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private ILogger<Payouts> Logger { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    private int _monthsBack = 6;
    private string _statusFilter = string.Empty;
    private bool _loading = true;
    private bool _loadFailed;
    private List<AdminPayoutBatchRowDto> _rows = new();
    private CancellationTokenSource? _cts;

    protected override Task OnInitializedAsync()
        => LoadAsync();

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;

        // Cancels any earlier request still running, so an older response cannot overwrite this
        // load's rows.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        _loading = true;
        _loadFailed = false;
        StateHasChanged();

        try
        {
            var rows = await Api.GetAdminPayoutsAsync(
                _monthsBack,
                string.IsNullOrEmpty(_statusFilter) ? null : _statusFilter,
                ct);
            _rows = rows.ToList();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Admin payouts load failed.");
            // The previous rows are kept; only the failure flag changes.
            _loadFailed = true;
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so the loading flag is always
            // cleared.
            _loading = false;
            StateHasChanged();
        }
    }

    private Task ReloadAsync() => LoadAsync();

    /// <summary>
    /// A row that another row names in RetryOfBatchId has been superseded by a retry, so only
    /// unreferenced rows remain: if B retries A and C retries B, only C is returned. Results are
    /// newest BatchDate first, with ties ordered by AuthorId.
    /// </summary>
    private List<AdminPayoutBatchRowDto> ChainTips()
    {
        var pointedTo = _rows
            .Where(r => r.RetryOfBatchId.HasValue)
            .Select(r => r.RetryOfBatchId!.Value)
            .ToHashSet();

        return _rows
            .Where(r => !pointedTo.Contains(r.Id))
            .OrderByDescending(r => r.BatchDate)
            .ThenBy(r => r.AuthorId)
            .ToList();
    }

    /// <summary>
    /// An unrecognized status is shown as its raw text.
    /// </summary>
    private string StatusLabel(string status) => status switch
    {
        "Pending"    => (string)L["Payouts_Status_Pending"],
        "Dispatched" => (string)L["Payouts_Status_Dispatched"],
        "Settled"    => (string)L["Payouts_Status_Settled"],
        "Failed"     => (string)L["Payouts_Status_Failed"],
        "Cancelled"  => (string)L["Payouts_Status_Cancelled"],
        _            => status,
    };

    /// <summary>
    /// Only Settled and Dispatched get the locked style; every other status, including Cancelled,
    /// gets pending.
    /// </summary>
    private static string StatusBadgeClass(string status) => status switch
    {
        "Settled"    => "reconciliation-admin__badge--locked",
        "Dispatched" => "reconciliation-admin__badge--locked",
        "Failed"     => "reconciliation-admin__badge--pending",
        "Pending"    => "reconciliation-admin__badge--pending",
        _            => "reconciliation-admin__badge--pending",
    };

    /// <summary>
    /// For example, 123456 cents becomes 1234.56, formats as "$1,234.56", and is shown as
    /// "€1,234.56".
    /// </summary>
    private static string FormatEur(long cents)
        => ((decimal)cents / 100m).ToString("C", System.Globalization.CultureInfo.GetCultureInfo("en-US")).Replace("$", "€");

    /// <summary>
    /// Cancels an in-flight load when the page goes away.
    /// </summary>
    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
