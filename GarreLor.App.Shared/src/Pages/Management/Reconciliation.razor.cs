/*
 * Loads reconciliation run summaries for a window of months back from the API and turns them into
 * tallies for display: distinct networks, locked and pending counts, and total platform variance
 * in cents. LoadAsync runs on initialization and again through ReloadAsync, and each load cancels
 * the one before it through the shared token source. Loading and failure flags bracket each
 * request so the view can show progress or an error. Helpers format cents as euro strings and
 * build per-run PDF report URLs, and Dispose cancels any load still running.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.RevenueShare;

namespace GarreLor.App.Shared.Pages.Management
{
    /// <summary>
    /// Revenue Share reconciliation admin overview.
    ///
    /// Sits at <c>/management/revenue-share/reconciliation</c> and lists
    /// every reconciliation run in the selected window, with summary tiles
    /// for run count, locked/pending status and total platform variance,
    /// plus a PDF report download per run.
    /// </summary>
    public partial class Reconciliation : ComponentBase, IDisposable
    {
        [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
        [Inject] private ILogger<Reconciliation> Logger { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private IAuthState AuthState { get; set; } = default!;
        [Inject] private IGarreLorApiClient Api { get; set; } = default!;

        // ── State ────────────────────────────────────────────────────────────

        /// <summary>How many months back the summary window starts.</summary>
        private int _monthsBack = 6;

        /// <summary>
        /// Starts true so the first render shows the loading state before OnInitializedAsync
        /// finishes.
        /// </summary>
        private bool            _loading   = true;
        private bool            _loadFailed;
        private List<ReconciliationRunSummaryDto> _runs = new();
        private int             _distinctNetworks;
        private int             _lockedCount;
        private int             _pendingCount;
        /// <summary>
        /// Kept in cents as a long; FormatEur converts it for display.
        /// </summary>
        private long            _totalVariance;
        private CancellationTokenSource? _cts;

        // ── Lifecycle ────────────────────────────────────────────────────────

        protected override Task OnInitializedAsync()
            => LoadAsync();

        // ── Data load (auth-gated) ───────────────────────────────────────────

        private async Task LoadAsync()
        {
            _ = AuthState.IsLoggedIn; // touch so AuthGate-driven re-render fires re-query
            // Cancelling the previous token means an older request still in flight ends with
            // OperationCanceledException instead of writing its result over a newer one.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;

            _loading    = true;
            _loadFailed = false;
            StateHasChanged();

            try
            {
                var runs = await Api.GetReconciliationRunsAsync(_monthsBack, ct);
                _runs = runs.ToList();
                // Ordinal comparison is case-sensitive, so network names differing only in case
                // count as separate networks.
                _distinctNetworks = _runs.Select(r => r.Network).Distinct(StringComparer.Ordinal).Count();
                _lockedCount      = _runs.Count(r => r.IsLocked);
                // Locked and pending partition the runs, so the two counts always add up to the
                // run count.
                _pendingCount     = _runs.Count(r => !r.IsLocked);
                _totalVariance    = _runs.Sum(r => r.PlatformVarianceCents);
            }
            catch (OperationCanceledException)
            {
                // User switched window mid-load — swallow.
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Reconciliation runs load failed.");
                // Earlier runs and tallies are not cleared, so the previous load's figures remain
                // in the fields.
                _loadFailed = true;
            }
            finally
            {
                _loading = false;
                StateHasChanged();
            }
        }

        private Task ReloadAsync() => LoadAsync();

        /// <summary>
        /// For example, 123456 cents becomes 1234.56, formats in en-US as "$1,234.56", and becomes
        /// "€1,234.56" after the symbol swap.
        /// </summary>
        private static string FormatEur(long cents) =>
            ((decimal)cents / 100m).ToString("C", CultureInfo.GetCultureInfo("en-US"))
                .Replace("$", "€");

        /// <summary>
        /// The network is percent-escaped, so "a b" becomes "a%20b". The year is padded to four
        /// digits and the month to two, so month 3 becomes "03".
        /// </summary>
        private static string ReportPdfUrl(string network, int year, int month) =>
            $"api/admin/revenueshare/reconciliation-runs/{Uri.EscapeDataString(network)}/{year:D4}-{month:D2}.pdf";

        public void Dispose()
        {
            // Cancelling here stops a load still in flight when the component is disposed.
            _cts?.Cancel();
            _cts?.Dispose();
        }
    }
}
