/*
 * Drives an admin page that lists ledger adjustment proposals for one status, lets an admin file a
 * new proposal, and approves or rejects existing ones. Every list refresh goes through LoadAsync,
 * which first cancels any earlier load through the shared token source; a successful submit,
 * approve or reject ends with a fresh load. Failures only set flags or a resource key for the
 * markup to show. The remaining static and localized helpers turn raw status strings, cent amounts
 * and actor ids into display text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.RevenueShare;

namespace GarreLor.App.Shared.Pages.Management;

public partial class LedgerAdjustments : IDisposable
{
    [Inject] private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject] private ILogger<LedgerAdjustments> Logger { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;

    /// <summary>
    /// Starts on "Pending", and a successful submit switches back to it.
    /// </summary>
    private string _statusFilter = "Pending";
    private bool _loading = true;
    private bool _loadFailed;
    private bool _submitFailed;
    /// <summary>
    /// Holds a resource key rather than text; null means no action error is shown.
    /// </summary>
    private string? _actionFailedKey;
    /// <summary>
    /// Replaced on every load and cancelled on Dispose.
    /// </summary>
    private CancellationTokenSource? _cts;

    private List<LedgerAdjustmentProposalDto> _rows = new();

    private string? _currentActorSub;

    private int? _proposalAuthorId;
    private long _proposalAmount;
    private string _proposalReason = string.Empty;
    private string _proposalEvidence = string.Empty;

    protected override Task OnInitializedAsync()
    {
        _currentActorSub = AuthState.CurrentUser?.Sub;
        return LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Signals any load still in flight to stop, so its late result does not overwrite rows
        // fetched for a newer filter.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        _loading = true;
        _loadFailed = false;
        _actionFailedKey = null;
        StateHasChanged();

        try
        {
            _ = AuthState.IsLoggedIn;
            // A cancelled load is swallowed silently and leaves the previous rows in place.
            var items = await Api.GetAdminLedgerAdjustmentsAsync(_statusFilter, ct);
            _rows = items.ToList();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Admin ledger-adjustments load failed.");
            _loadFailed = true;
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so the spinner always clears.
            _loading = false;
            StateHasChanged();
        }
    }

    private Task ReloadAsync() => LoadAsync();

    private bool CanSubmitProposal()
    {
        // For example author 5, amount -250 and reason "dup" pass; negative amounts are allowed,
        // but zero or a null author is not.
        return _proposalAuthorId is > 0
            && _proposalAmount != 0L
            && !string.IsNullOrWhiteSpace(_proposalReason);
    }

    private async Task SubmitProposalAsync()
    {
        if (!CanSubmitProposal()) return;

        _submitFailed = false;
        StateHasChanged();

        // The reason is trimmed, and evidence that is empty or only whitespace is sent as null.
        var request = new CreateLedgerAdjustmentRequest(
            AuthorId: _proposalAuthorId!.Value,
            AmountEurCents: _proposalAmount,
            Reason: _proposalReason.Trim(),
            EvidenceLinks: string.IsNullOrWhiteSpace(_proposalEvidence) ? null : _proposalEvidence.Trim());

        _ = AuthState.IsLoggedIn;
        // A null result counts as failure, and the form fields are kept so the admin can retry.
        var created = await Api.CreateLedgerAdjustmentAsync(request, CancellationToken.None);
        if (created is null)
        {
            _submitFailed = true;
            StateHasChanged();
            return;
        }

        // Clears the form and shows Pending so the new proposal appears in the list.
        _proposalAuthorId = null;
        _proposalAmount = 0L;
        _proposalReason = string.Empty;
        _proposalEvidence = string.Empty;
        _statusFilter = "Pending";
        await LoadAsync();
    }

    private async Task ApproveAsync(Guid proposalId)
    {
        _actionFailedKey = null;
        _ = AuthState.IsLoggedIn;
        // A null result keeps the current rows and only raises the failure toast key.
        var ok = await Api.ApproveLedgerAdjustmentAsync(proposalId, CancellationToken.None);
        if (ok is null)
        {
            _actionFailedKey = "LedgerAdj_ApproveFailedToast";
            StateHasChanged();
            return;
        }
        await LoadAsync();
    }

    private async Task RejectAsync(Guid proposalId)
    {
        _actionFailedKey = null;
        _ = AuthState.IsLoggedIn;
        var ok = await Api.RejectLedgerAdjustmentAsync(proposalId, CancellationToken.None);
        if (ok is null)
        {
            _actionFailedKey = "LedgerAdj_RejectFailedToast";
            StateHasChanged();
            return;
        }
        await LoadAsync();
    }

    private string StatusLabel(string status)
    {
        // A status without a resource key is shown raw.
        return status switch
        {
            "Pending" => L["LedgerAdj_Status_Pending"]!,
            "Approved" => L["LedgerAdj_Status_Approved"]!,
            "Rejected" => L["LedgerAdj_Status_Rejected"]!,
            _ => status,
        };
    }

    private static string StatusBadgeClass(string status)
    {
        // Only Approved gets the locked style; Rejected and unknown statuses share the pending
        // style.
        return status switch
        {
            "Approved" => "reconciliation-admin__badge--locked",
            "Rejected" => "reconciliation-admin__badge--pending",
            _ => "reconciliation-admin__badge--pending",
        };
    }

    private static string FormatEur(long cents)
    {
        // For example 12345 cents becomes 123.45, is formatted as "$123.45" and then shown as
        // "€123.45".
        var amount = cents / 100m;
        return amount.ToString("C", CultureInfo.GetCultureInfo("en-US")).Replace("$", "€");
    }

    private static string TrimActor(string actorId)
    {
        // For example "prov|abc" gives "abc"; a pipe at index 0 or as the last character leaves
        // the id unchanged.
        var pipeIdx = actorId.IndexOf('|');
        return pipeIdx > 0 && pipeIdx < actorId.Length - 1 ? actorId[(pipeIdx + 1)..] : actorId;
    }

    public void Dispose()
    {
        // Stops any pending load before its token source is released.
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
