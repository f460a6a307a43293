using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.RevenueShare;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>Monthly net-earnings series for an author's story. Graceful-empty on failure.</summary>
    public async Task<IReadOnlyList<AuthorStoryMonthEarningsDto>> GetStoryMonthlyEarningsAsync(int authorId, int storyId, CancellationToken ct = default)
    {
        try
        {
            // GetFromJsonAsync throws on any non-success status, so a 404 for an unknown author or
            // story lands in the catch blocks below and becomes an empty list. Callers therefore
            // cannot tell "no data" from "failed" here, unlike GetPayoutsAsync, which returns null
            // on failure.
            return await httpClient.GetFromJsonAsync<List<AuthorStoryMonthEarningsDto>>(
                       $"api/revenueshare/authors/{authorId}/stories/{storyId}/earnings", ct)
                   ?? new List<AuthorStoryMonthEarningsDto>();
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching monthly earnings for authorId={AuthorId} storyId={StoryId}.", authorId, storyId);
            // The failure paths return a shared empty array while the success path returns a List.
            // Callers should only rely on IReadOnlyList and must not cast the result to modify it.
            return Array.Empty<AuthorStoryMonthEarningsDto>();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch monthly earnings for authorId={AuthorId} storyId={StoryId}.", authorId, storyId);
            return Array.Empty<AuthorStoryMonthEarningsDto>();
        }
    }

    /// <summary>Author read-only "why this number" sample. Returns null on failure.</summary>
    public async Task<AuthorAttributionExplainabilityDto?> GetAttributionExplainabilityAsync(int authorId, CancellationToken ct = default)
    {
        try
        {
            // A JSON body of literal null deserializes to null without throwing, so a null result
            // can mean either a failure or a server that has no sample to return.
            return await httpClient.GetFromJsonAsync<AuthorAttributionExplainabilityDto>(
                $"api/revenueshare/authors/{authorId}/attribution/explainability", ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching attribution explainability for authorId={AuthorId}.", authorId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch attribution explainability for authorId={AuthorId}.", authorId);
            return null;
        }
    }

    /// <summary>Ad-vs-Premium revenue split for the author's dashboard card. Null if unavailable.</summary>
    public async Task<AuthorAdPremiumSplitDto?> GetAdPremiumSplitAsync(int authorId, CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<AuthorAdPremiumSplitDto>(
                $"api/revenueshare/authors/{authorId}/earnings/ad-premium-split", ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching ad/premium split for authorId={AuthorId}.", authorId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch ad/premium split for authorId={AuthorId}.", authorId);
            return null;
        }
    }

    /// <summary>Per-story Premium attribution split for the author's dashboard card. Null if unavailable.</summary>
    public async Task<AuthorStoryPremiumDto?> GetStoryPremiumSplitAsync(int authorId, CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<AuthorStoryPremiumDto>(
                $"api/revenueshare/authors/{authorId}/earnings/story-premium-split", ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching story premium split for authorId={AuthorId}.", authorId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch story premium split for authorId={AuthorId}.", authorId);
            return null;
        }
    }

    /// <summary>Recent payout batches for an author. Empty when the response is null; null on failure.</summary>
    public async Task<IReadOnlyList<PayoutBatchDto>?> GetPayoutsAsync(int authorId, CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<List<PayoutBatchDto>>(
                       $"api/revenueshare/authors/{authorId}/payouts", ct)
                   ?? new List<PayoutBatchDto>();
        }
        // `?? new()` only guards null, not exceptions:
        // GetFromJsonAsync buffers the whole response before deserializing, so a mid-stream drop or server
        // 5xx can still throw here. Swallowed-and-logged rather than propagated, returning null so the
        // caller can tell a failed fetch from a verified-empty history.
        // The transient subset gets a Warning instead of the Error every other failure keeps.
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching payouts for author={AuthorId}.", authorId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch payouts for author={AuthorId}.", authorId);
            return null;
        }
    }

    /// <summary>The author's payout account (KYC) state. Null if unavailable.</summary>
    public async Task<PayoutAccountDto?> GetPayoutAccountAsync(CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<PayoutAccountDto>("api/revenueshare/payout-account", ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching payout account.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch payout account.");
            return null;
        }
    }

    /// <summary>Sets the author's VAT ID. Null on failure.</summary>
    public async Task<SetVatIdResponse?> SetVatIdAsync(SetVatIdRequest request, CancellationToken ct = default)
    {
        // The null check sits outside the try block, so a null request throws
        // ArgumentNullException to the caller instead of being logged and returned as null.
        ArgumentNullException.ThrowIfNull(request);
        try
        {
            var response = await httpClient.PutAsJsonAsync("api/revenueshare/payout-account/vat-id", request, ct);
            // The status check comes before reading the body so that an error payload is never
            // parsed as a SetVatIdResponse. Only the status is logged; the request body is not
            // written to the log, so the VAT value stays out of it.
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("SetVatId returned {Status}.", response.StatusCode);
                return null;
            }

            // A success status with an empty body makes ReadFromJsonAsync throw, and the general
            // catch below turns that into null. So null can follow a write the server actually
            // applied.
            return await response.Content.ReadFromJsonAsync<SetVatIdResponse>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure setting VAT ID.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to set VAT ID.");
            return null;
        }
    }

    /// <summary>Sets the author's payout address. Null on failure.</summary>
    public async Task<PayoutAccountDto?> SetPayoutAddressAsync(SetPayoutAddressRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        try
        {
            // This is a PUT, which is meant to replace the stored address, so a retry after a
            // transient failure sends the same full request again.
            var response = await httpClient.PutAsJsonAsync("api/revenueshare/payout-account/address", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("SetPayoutAddress returned {Status}.", response.StatusCode);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<PayoutAccountDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure setting payout address.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to set payout address.");
            return null;
        }
    }

    /// <summary>Records the author's tax-form completion status. Null on failure.</summary>
    public async Task<PayoutAccountDto?> SetTaxFormStatusAsync(bool completed, CancellationToken ct = default)
    {
        try
        {
            // The flag goes inside a small body object rather than as a bare boolean, so the
            // server receives a JSON object, not the literal true or false.
            var response = await httpClient.PutAsJsonAsync(
                "api/revenueshare/payout-account/tax-form", new SetTaxFormStatusBody(completed), ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("SetTaxFormStatus returned {Status}.", response.StatusCode);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<PayoutAccountDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure setting tax-form status.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to set tax-form status.");
            return null;
        }
    }

    /// <summary>Starts payout-account (KYC) onboarding; null on failure.</summary>
    public async Task<StartOnboardingResponse?> StartPayoutOnboardingAsync(StartOnboardingRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        try
        {
            // This is a POST, so repeating it after a transient failure may start onboarding a
            // second time. Whether that is harmless depends on the server.
            var response = await httpClient.PostAsJsonAsync("api/revenueshare/payout-account/onboarding", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("StartPayoutOnboarding returned {Status}.", response.StatusCode);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<StartOnboardingResponse>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure starting payout onboarding.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to start payout onboarding.");
            return null;
        }
    }

    /// <summary>Refreshes the author's payout account; null on failure.</summary>
    public async Task<PayoutAccountDto?> RefreshPayoutAccountAsync(CancellationToken ct = default)
    {
        try
        {
            // An empty POST is used because the refresh carries no input; the account is
            // identified from the caller's authenticated context, not from a parameter.
            var response = await httpClient.PostAsync("api/revenueshare/payout-account/refresh", content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("RefreshPayoutAccount returned {Status}.", response.StatusCode);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<PayoutAccountDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure refreshing payout account.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to refresh payout account.");
            return null;
        }
    }

    /// <summary>
    /// Admin RevenueShare audit log, optionally filtered server-side.
    /// Returns an empty list when the call fails.
    /// </summary>
    /// <param name="type">Exact event-type filter, or <c>null</c> for all types.</param>
    /// <param name="subjectAuthorId">Only rows whose <c>SubjectAuthorId</c> matches, or <c>null</c> for all.</param>
    /// <param name="fromUtc">Lower bound on the event timestamp, or <c>null</c>.</param>
    /// <param name="toUtc">Upper bound on the event timestamp, or <c>null</c>.</param>
    /// <param name="limit">Maximum rows, or <c>null</c> to use the API default.</param>
    /// <param name="ct">Cancellation.</param>
    public async Task<IReadOnlyList<AdminAuditLogRowDto>> GetAdminAuditLogAsync(
        string? type = null,
        int? subjectAuthorId = null,
        DateTime? fromUtc = null,
        DateTime? toUtc = null,
        int? limit = null,
        CancellationToken ct = default)
    {
        try
        {
            var query = new List<string>();
            // An empty string is treated like null and adds no filter, so callers cannot ask for
            // an empty event type. The value is escaped so that "&", "=" or spaces in a type
            // cannot split or corrupt the query.
            if (!string.IsNullOrEmpty(type))
            {
                query.Add("type=" + Uri.EscapeDataString(type));
            }

            // Integers need no escaping. The value is sent as is, including zero or negative
            // values, and any range check is left to the server.
            if (subjectAuthorId is not null)
            {
                query.Add($"subjectAuthorId={subjectAuthorId.Value}");
            }

            if (fromUtc is not null)
            {
                // The "o" format keeps the DateTime's Kind: a Utc value ends in "Z", a Local one
                // carries its offset, and an Unspecified one carries neither, so the server sees
                // the value with no zone. For example, 2024-03-01T00:00:00 with Kind Utc becomes
                // "2024-03-01T00:00:00.0000000Z". Escaping is needed because ":" and "+" from an
                // offset are not safe to place raw in a query value.
                query.Add("fromUtc=" + Uri.EscapeDataString(fromUtc.Value.ToString("o")));
            }

            if (toUtc is not null)
            {
                // Same Kind rule as fromUtc. The two bounds are sent as given, with no check that
                // fromUtc precedes toUtc, so any inverted range is left to the server.
                query.Add("toUtc=" + Uri.EscapeDataString(toUtc.Value.ToString("o")));
            }

            if (limit is not null)
            {
                query.Add($"limit={limit.Value}");
            }

            var url = "api/admin/revenueshare/audit-log";
            // The "?" is added only when at least one filter exists, so a call with no filters
            // hits the bare endpoint. Parts are joined in a fixed order (type, subjectAuthorId,
            // fromUtc, toUtc, limit); the order does not change meaning, but it keeps the URL
            // stable for logs.
            if (query.Count > 0)
            {
                url += "?" + string.Join("&", query);
            }

            return await httpClient.GetFromJsonAsync<List<AdminAuditLogRowDto>>(url, ct)
                   ?? new List<AdminAuditLogRowDto>();
        }
        // `?? new()` only guards null, not exceptions: GetFromJsonAsync buffers the whole response before
        // deserializing, so a mid-stream drop or server 5xx can still throw here. Swallowed-and-logged
        // rather than propagated, consistent with this client's other RevenueShare methods.
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching admin audit log.");
            return Array.Empty<AdminAuditLogRowDto>();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch admin audit log.");
            return Array.Empty<AdminAuditLogRowDto>();
        }
    }

    /// <summary>
    /// Admin per-author revenue-share drill-down for one author, or <c>null</c> when the call
    /// fails — so the caller can render an error state instead of an empty one.
    /// </summary>
    public async Task<AdminAuthorDrillDownDto?> GetAdminAuthorDrillDownAsync(int authorId, CancellationToken ct = default)
    {
        try
        {
            // Returning null on every failure, including a 404 for a missing author, lets the page
            // show an error state. An empty drill-down object would look like real data, so null
            // avoids that confusion.
            return await httpClient.GetFromJsonAsync<AdminAuthorDrillDownDto>(
                $"api/admin/revenueshare/authors/{authorId}", ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching admin author drill-down for {AuthorId}.", authorId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch admin author drill-down for {AuthorId}.", authorId);
            return null;
        }
    }

    /// <summary>
    /// Admin ledger-adjustment proposals awaiting human approval.
    /// Returns an empty list when the call fails.
    /// </summary>
    /// <param name="status">Status filter (e.g. <c>"pending"</c>), or <c>null</c> for all rows.</param>
    /// <param name="ct">Cancellation.</param>
    public async Task<IReadOnlyList<LedgerAdjustmentProposalDto>> GetAdminLedgerAdjustmentsAsync(
        string? status = null,
        CancellationToken ct = default)
    {
        try
        {
            var url = "api/admin/revenueshare/ledger-adjustments";
            // Same rule as the audit-log type filter: an empty status means all rows, and the
            // value is escaped before it goes into the URL.
            if (!string.IsNullOrEmpty(status))
            {
                url += "?status=" + Uri.EscapeDataString(status);
            }

            return await httpClient.GetFromJsonAsync<List<LedgerAdjustmentProposalDto>>(url, ct)
                   ?? new List<LedgerAdjustmentProposalDto>();
        }
        // `?? new()` only guards null, not exceptions: GetFromJsonAsync buffers the whole response before
        // deserializing, so a mid-stream drop or server 5xx can still throw here. Swallowed-and-logged
        // rather than propagated, consistent with this client's other RevenueShare methods.
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching ledger-adjustment proposals.");
            return Array.Empty<LedgerAdjustmentProposalDto>();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch ledger-adjustment proposals.");
            return Array.Empty<LedgerAdjustmentProposalDto>();
        }
    }

    /// <summary>
    /// Proposes a manual ledger adjustment.
    /// Returns <c>null</c> when the call fails OR the API rejects the request.
    /// </summary>
    public async Task<LedgerAdjustmentProposalDto?> CreateLedgerAdjustmentAsync(
        CreateLedgerAdjustmentRequest request,
        CancellationToken ct = default)
    {
        try
        {
            // Failures are logged without the request amount or reason, so sensitive ledger
            // details do not reach the logs. Only the status and author id are recorded.
            var response = await httpClient.PostAsJsonAsync("api/admin/revenueshare/ledger-adjustments", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "CreateLedgerAdjustment returned {Status} for author {AuthorId}.",
                    response.StatusCode,
                    request.AuthorId);
                return null;
            }

            // Both a rejected proposal and a transport failure end in null. Callers that need the
            // reason must read the logs, because the return value does not carry it.
            return await response.Content.ReadFromJsonAsync<LedgerAdjustmentProposalDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure creating ledger-adjustment proposal.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to create ledger-adjustment proposal.");
            return null;
        }
    }

    /// <summary>
    /// Approves a pending ledger-adjustment proposal. Returns <c>null</c> when
    /// the call fails OR the API rejects the request (e.g. already decided).
    /// </summary>
    public async Task<LedgerAdjustmentProposalDto?> ApproveLedgerAdjustmentAsync(Guid proposalId, CancellationToken ct = default)
    {
        try
        {
            // The Guid is formatted in its default hyphenated form inside the path, so it needs no
            // escaping. An already decided proposal comes back as a non-success status, which is
            // mapped to null below.
            var response = await httpClient.PostAsync($"api/admin/revenueshare/ledger-adjustments/{proposalId}/approve", content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "ApproveLedgerAdjustment returned {Status} for proposal {ProposalId}.",
                    response.StatusCode,
                    proposalId);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<LedgerAdjustmentProposalDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure approving ledger-adjustment {ProposalId}.", proposalId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to approve ledger-adjustment {ProposalId}.", proposalId);
            return null;
        }
    }

    /// <summary>
    /// Rejects a pending ledger-adjustment proposal. Returns
    /// <c>null</c> when the call fails OR the API rejects the request (e.g. already decided).
    /// </summary>
    public async Task<LedgerAdjustmentProposalDto?> RejectLedgerAdjustmentAsync(Guid proposalId, CancellationToken ct = default)
    {
        try
        {
            // Mirrors approve. A proposal that has already been approved or rejected produces a
            // non-success status, which is mapped to null here.
            var response = await httpClient.PostAsync($"api/admin/revenueshare/ledger-adjustments/{proposalId}/reject", content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "RejectLedgerAdjustment returned {Status} for proposal {ProposalId}.",
                    response.StatusCode,
                    proposalId);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<LedgerAdjustmentProposalDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure rejecting ledger-adjustment {ProposalId}.", proposalId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to reject ledger-adjustment {ProposalId}.", proposalId);
            return null;
        }
    }

    /// <summary>
    /// Requests closure of an author account. Returns <c>null</c> when the call fails OR the API
    /// rejects it.
    /// </summary>
    public async Task<CloseAuthorAccountResponse?> CloseAuthorAccountAsync(
        int authorId,
        CloseAuthorAccountRequest request,
        CancellationToken ct = default)
    {
        try
        {
            // The author id appears both in the path and possibly in the request body. Only the
            // path value is logged, so a mismatch between the two would not show in the warning.
            var response = await httpClient.PostAsJsonAsync($"api/admin/revenueshare/authors/{authorId}/close", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "CloseAuthorAccount returned {Status} for author {AuthorId}.",
                    response.StatusCode,
                    authorId);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<CloseAuthorAccountResponse>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure closing author {AuthorId}.", authorId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to close author {AuthorId}.", authorId);
            return null;
        }
    }

    /// <summary>
    /// Admin author-attribution disputes queue. Returns an empty list when the call fails.
    /// </summary>
    /// <param name="status">
    /// Status filter (<c>Submitted</c>/<c>UnderReview</c>/<c>Resolved</c>/<c>Rejected</c>),
    /// or <c>null</c> for all disputes.
    /// </param>
    /// <param name="ct">Cancellation.</param>
    public async Task<IReadOnlyList<AuthorDisputeDto>> GetAdminDisputesAsync(
        string? status = null,
        CancellationToken ct = default)
    {
        try
        {
            var url = "api/admin/revenueshare/disputes";
            // An empty status is treated like null and returns all disputes. The filter is escaped
            // before it goes into the query.
            if (!string.IsNullOrEmpty(status))
            {
                url += "?status=" + Uri.EscapeDataString(status);
            }

            return await httpClient.GetFromJsonAsync<List<AuthorDisputeDto>>(url, ct)
                   ?? new List<AuthorDisputeDto>();
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching admin disputes (status={Status}).", status);
            return Array.Empty<AuthorDisputeDto>();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch admin disputes.");
            return Array.Empty<AuthorDisputeDto>();
        }
    }

    /// <summary>Admin one-dispute drill-down. Returns null on failure.</summary>
    public async Task<AuthorDisputeDto?> GetAdminDisputeAsync(Guid disputeId, CancellationToken ct = default)
    {
        try
        {
            // A 404 for an unknown dispute id throws inside GetFromJsonAsync and becomes null, the
            // same result as a network failure.
            return await httpClient.GetFromJsonAsync<AuthorDisputeDto>($"api/admin/revenueshare/disputes/{disputeId}", ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching dispute {DisputeId}.", disputeId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch dispute {DisputeId}.", disputeId);
            return null;
        }
    }

    /// <summary>
    /// Admin resolution — <b>accept</b> a dispute. Returns the resolved dispute, or <c>null</c> on
    /// failure or a non-success response (e.g. already resolved).
    /// </summary>
    public async Task<AuthorDisputeDto?> AcceptAdminDisputeAsync(
        Guid disputeId,
        AcceptAuthorDisputeRequest request,
        CancellationToken ct = default)
    {
        try
        {
            // If the dispute is already resolved, the server answers with a non-success status,
            // which maps to null here rather than throwing.
            var response = await httpClient.PostAsJsonAsync($"api/admin/revenueshare/disputes/{disputeId}/accept", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "AcceptAdminDispute returned {Status} for dispute {DisputeId}.",
                    response.StatusCode,
                    disputeId);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<AuthorDisputeDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure accepting dispute {DisputeId}.", disputeId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to accept dispute {DisputeId}.", disputeId);
            return null;
        }
    }
}
