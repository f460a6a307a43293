/*
 * Records that carry subscription plan details and a subscription's current status, compared by
 * value.
 */
namespace GarreLor.Shared.DTOs;

public record SubscriptionPlanDto(
    string PlanId,
    string Name,
    decimal Price,
    string Interval,
    string Description,
    bool IsPopular,
    string Currency = "eur");

/// <summary>
/// Provider defaults to null when it is omitted.
/// </summary>
public record SubscriptionStatusDto(
    bool Active,
    string? PlanId,
    DateTime? ExpiresAt,
    string? Status,
    bool CancelAtPeriodEnd,
    string? Provider = null);
