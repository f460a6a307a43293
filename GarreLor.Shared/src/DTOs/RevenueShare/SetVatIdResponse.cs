namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Story 34.7: SetVatId responds with the account plus a validation error
/// (null when valid).
/// </summary>
public sealed record SetVatIdResponse(PayoutAccountDto Account, string? ValidationError);
