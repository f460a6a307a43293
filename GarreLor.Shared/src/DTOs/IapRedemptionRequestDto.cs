/*
 * Carries a purchase receipt and its product id for redemption.
 */
namespace GarreLor.Shared.DTOs;

public record IapRedemptionRequestDto(
    string Receipt,
    string ProductId);
