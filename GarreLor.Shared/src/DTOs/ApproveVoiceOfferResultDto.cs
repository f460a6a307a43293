/*
 * Immutable result of approving a voice offer: whether payout is pending, plus optional transfer
 * id, null by default.
 */
namespace GarreLor.Shared.DTOs;

public record ApproveVoiceOfferResultDto(bool PayoutPending, string? TransferId = null);
