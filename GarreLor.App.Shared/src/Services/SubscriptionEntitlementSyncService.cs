using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// On sign-in, asks the server's billing record whether the user holds an active subscription, so
/// a store subscription counts as Premium even when the token lacks the Premium role. The server
/// decides; an unreadable status counts as not entitled.
/// </summary>
public sealed class SubscriptionEntitlementSyncService(
    IGarreLorApiClient api,
    ILogger<SubscriptionEntitlementSyncService> logger)
{
    /// <returns><c>true</c> only when the server reports an active subscription.</returns>
    public async Task<bool> SyncOnSignInAsync(CancellationToken ct = default)
    {
        var status = await api.GetSubscriptionStatusAsync(ct);
        var entitled = status is { Active: true };
        logger.LogDebug("SubscriptionEntitlementSyncService: server subscription active={Active}.", entitled);
        return entitled;
    }
}
