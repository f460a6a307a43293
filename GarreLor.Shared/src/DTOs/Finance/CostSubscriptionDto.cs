/*
 * Two immutable records describe a recurring cost subscription: the first carries an Id, the
 * second carries the same fields without one.
 */
namespace GarreLor.Shared.DTOs.Finance;

public sealed record CostSubscriptionDto(
    int Id,
    string Name,
    string Vendor,
    string Category,
    long MonthlyAmountMinor,
    string Currency,
    int Quantity,
    DateOnly StartMonth,
    DateOnly? EndMonth,
    decimal AllocationPercent,
    string Notes);

/// <summary>
/// Holds every field of CostSubscriptionDto except Id, so a save request does not supply the
/// identity.
/// </summary>
public sealed record SaveCostSubscriptionRequest(
    string Name,
    string Vendor,
    string Category,
    long MonthlyAmountMinor,
    string Currency,
    int Quantity,
    DateOnly StartMonth,
    DateOnly? EndMonth,
    decimal AllocationPercent,
    string Notes);
