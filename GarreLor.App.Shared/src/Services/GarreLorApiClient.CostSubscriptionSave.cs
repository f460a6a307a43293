/*
 * Sends a cost subscription save request as JSON to the finance subscriptions endpoint and returns
 * the subscription deserialized from the reply.
 */
using System.Net.Http.Json;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Finance;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    public async Task<CostSubscriptionDto?> SaveCostSubscriptionAsync(SaveCostSubscriptionRequest request, CancellationToken ct = default)
    {
        // Finance endpoints share the "api/admin/finance" root with the entries and invoices.
        var response = await httpClient.PostAsJsonAsync("api/admin/finance/subscriptions", request, ct);
        // A failed save returns null rather than throwing, so callers must check for null.
        if (!response.IsSuccessStatusCode) return null;
        return await response.Content.ReadFromJsonAsync<CostSubscriptionDto>(cancellationToken: ct);
    }
}
