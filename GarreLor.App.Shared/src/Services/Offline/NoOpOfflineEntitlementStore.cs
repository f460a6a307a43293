using GarreLor.Offline.Abstractions;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Default <see cref="IOfflineEntitlementStore"/> for hosts without SQLite: records nothing and
/// evaluates the live value with no stored confirmation.
/// </summary>
public sealed class NoOpOfflineEntitlementStore : IOfflineEntitlementStore
{
    /// <inheritdoc />
    public bool IsSupported => false;

    /// <inheritdoc />
    public Task RecordConfirmedAsync(string sub, bool isPremium, CancellationToken ct = default)
        => Task.CompletedTask;

    /// <inheritdoc />
    public Task<OfflineEntitlementDecision> EvaluateAsync(string sub, bool liveIsPremium, CancellationToken ct = default)
        => Task.FromResult(OfflineEntitlement.Evaluate(isOnline: true, liveIsPremium, null, DateTimeOffset.UtcNow));
}
