/*
 * Records a confirmed premium flag for each sub and evaluates an OfflineEntitlementDecision from
 * the sub and the live premium flag.
 */
using GarreLor.Offline.Abstractions;

namespace GarreLor.App.Shared.Services.Offline;

public interface IOfflineEntitlementStore
{
    bool IsSupported { get; }
    Task RecordConfirmedAsync(string sub, bool isPremium, CancellationToken ct = default);
    Task<OfflineEntitlementDecision> EvaluateAsync(string sub, bool liveIsPremium, CancellationToken ct = default);
}
