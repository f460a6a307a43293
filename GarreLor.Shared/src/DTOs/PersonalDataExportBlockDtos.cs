using GarreLor.Shared.Validation;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Personal-data block sourced from the Auth0 Management API. Metadata bags are forwarded
/// as-is so curated user_metadata / app_metadata shapes survive without re-modelling.
/// </summary>
public sealed record PersonalDataAuth0IdentityBlockDto(
    ExternalProcessorDsarStatus Status,
    string Note,
    [property: Log(LogSensitivity.ClaimValue)] IReadOnlyDictionary<string, object>? UserMetadata,
    [property: Log(LogSensitivity.ClaimValue)] IReadOnlyDictionary<string, object>? AppMetadata,
    IReadOnlyList<string>? IdentityProviders,
    bool? EmailVerified,
    DateTime? Auth0CreatedAtUtc,
    DateTime? Auth0UpdatedAtUtc,
    DateTime? LastLoginAtUtc,
    int? LoginsCount,
    string AuthenticationLogRetentionNotice);

/// <summary>
/// Personal-data block sourced from OneSignal: the member's subscription records.
/// </summary>
public sealed record PersonalDataOneSignalBlockDto(
    ExternalProcessorDsarStatus Status,
    string Note,
    IReadOnlyList<PersonalDataOneSignalSubscriptionDto>? Subscriptions);

/// <summary>One OneSignal subscription record (push/email/sms opt-in state).</summary>
public sealed record PersonalDataOneSignalSubscriptionDto(string? Type, string? DeviceType, bool? Enabled, DateTime? CreatedAtUtc);

/// <summary>
/// Personal-data block sourced from Stripe: customer, subscription and invoice history, plus the
/// Connect account and payouts for a member who is also an author.
/// </summary>
public sealed record PersonalDataStripeBlockDto(
    ExternalProcessorDsarStatus Status,
    string Note,
    PersonalDataStripeCustomerDto? Customer,
    IReadOnlyList<PersonalDataStripeSubscriptionDto>? Subscriptions,
    IReadOnlyList<PersonalDataStripeInvoiceDto>? Invoices,
    PersonalDataStripeConnectAccountDto? ConnectAccount,
    IReadOnlyList<PersonalDataStripePayoutDto>? Payouts);
