/*
 * Record holding an in-app purchase redemption's status, plan, optional expiry and error text.
 */
namespace GarreLor.Shared.DTOs;

public record IapRedemptionResultDto(
    string Status,
    string Provider,
    string PlanId,
    DateTime? ExpiresAt,
    string? Error);
