/*
 * Immutable record describing a purchasable credit pack and its price.
 */
namespace GarreLor.Shared.DTOs.Credits;

/// <summary>
/// Price is in whole cents, and the four product ids default to null when omitted.
/// </summary>
public sealed record CreditPackDto(
    string PackId,
    long Credits,
    int PriceCents,
    string Currency,
    string? AppleProductId = null,
    string? GoogleProductId = null,
    string? AmazonProductId = null,
    string? SamsungProductId = null);
