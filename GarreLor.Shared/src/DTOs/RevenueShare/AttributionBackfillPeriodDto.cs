namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>One subscriber's premium period (the backfill's per-subscriber input).</summary>
public sealed record AttributionBackfillPeriodDto(
    Guid PremiumPeriodId, int SubscriberAuthorId,
    DateOnly FirstDay, DateOnly LastDay,
    string? Status, bool Eligible,
    string? IneligibleReason);
