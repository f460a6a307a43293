namespace GarreLor.Shared.DTOs;

/// <summary>
/// One payout-account row in a <see cref="PersonalDataIncomeReport"/> — a writer's
/// Stripe Connect account plus its tax-profile fields.
/// </summary>
public sealed record PersonalDataPayoutAccountDto(
    Guid Id,
    string StripeAccountId,
    string Country,
    string TaxResidencyCountry,
    string PayoutMethodType,
    bool KycChargesEnabled,
    bool KycPayoutsEnabled,
    bool Revoked,
    string? VatId,
    string VatIdValidationStatus,
    string TaxClassification,
    bool IsKleinunternehmer,
    string? AddressLine1,
    string? AddressLine2,
    string? PostalCode,
    string? City,
    string AddressCountry,
    DateTime? TaxFormCompletedAt,
    DateTime CreatedAtUtc,
    DateTime LastSyncedAtUtc);
