namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>Platform-wide per-day reconciliation row of one attribution-backfill run.</summary>
public sealed record AttributionBackfillDayDto(
    DateOnly Day, int EventsRead, int SubscribersWithPeriod,
    int InputsAccepted, int InputsDroppedIneligiblePeriod,
    bool AlreadyAttributed);
