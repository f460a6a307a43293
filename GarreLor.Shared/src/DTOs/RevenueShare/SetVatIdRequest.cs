namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Story 34.7: update for the author's VAT ID.
/// </summary>
public sealed record SetVatIdRequest(string? VatId);
