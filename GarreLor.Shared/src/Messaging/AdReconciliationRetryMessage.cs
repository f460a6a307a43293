namespace GarreLor.Shared.Messaging;

/// <summary>
/// Delayed-retry poke for the ad-reconciliation job, carrying the network,
/// month and attempt number (0-based, counting completed attempts: the
/// retriggered run is attempt <see cref="Attempt"/>+1).
/// </summary>
public sealed record AdReconciliationRetryMessage(
    string Network,
    DateTime MonthStartUtc,
    int Attempt);
