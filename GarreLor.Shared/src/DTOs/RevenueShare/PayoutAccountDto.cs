namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Story 34.6: read model for a single author's Stripe Connect account so the
/// studio can render its Billing / Payout Account page from a typed client.
/// </summary>
public sealed record PayoutAccountDto(
    int AuthorId,
    string? StripeAccountId,
    string? Country,
    string TaxResidencyCountry,
    string PayoutMethodType,
    bool KycChargesEnabled,
    bool KycPayoutsEnabled,
    string? RequirementsCurrentlyDue,
    string? RequirementsPastDue,
    string? DisabledReason,
    bool Revoked,
    DateTime LastSyncedAtUtc,
    PayoutAccountStatus Status,
    // Story 34.7: reverse-charge VAT fields. Defaults keep older callers
    // (e.g. JSON without these keys) working.
    string? VatId = null,
    string VatIdValidationStatus = "NotProvided",
    string TaxClassification = "NonBusinessConsumer",
    // Story 34.8: structured Address.Line1/Line2/PostalCode/City/Country.
    string? AddressLine1 = null,
    string? AddressLine2 = null,
    string? PostalCode = null,
    string? City = null,
    string? AddressCountry = null,
    // Story 34.9: null until the author completes the tax form.
    DateTime? TaxFormCompletedAt = null);
