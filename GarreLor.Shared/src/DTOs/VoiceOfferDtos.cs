using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

/// <summary>Parties involved in a Voice-Offer: the author, the speaker, the story title and both languages.</summary>
public record VoiceOfferPartiesDto(
    string AuthorUserId,
    string SpeakerUserId,
    string BriefStoryTitle,
    string AuthorLanguage,
    string SpeakerLanguage);

/// <summary>Price transparency: what the author pays, the platform commission, the Stripe fee and what the speaker nets.</summary>
public record PricingBreakdownDto(
    long GrossCents,
    long CommissionCents,
    long? StripeFeeCents,
    long? SpeakerNetCents,
    string Currency);

/// <summary>
/// Result of starting an offer payment: the Stripe Checkout URL the author is sent to in order to
/// pay.
/// </summary>
public record StartOfferPaymentResultDto(string CheckoutUrl);

/// <summary>
/// Payment state of a Voice-Offer; SpeakerNetCents stays nullable here as in the pricing breakdown,
/// and HeldAtUtc is nullable.
/// </summary>
public record VoiceOfferPaymentStatusDto(
    VoiceOfferPaymentStatus Status,
    long GrossCents,
    long? SpeakerNetCents,
    string Currency,
    DateTime? HeldAtUtc);

/// <summary>The speaker's Stripe Connect account state.</summary>
public record SpeakerPayoutStatusDto(
    bool HasAccount,
    bool ChargesEnabled,
    bool PayoutsEnabled,
    bool Revoked,
    string? DisabledReason);

/// <summary>
/// Result of starting speaker onboarding: the Stripe Connect URL the speaker follows to set up a
/// payout account.
/// </summary>
public record StartSpeakerOnboardingResultDto(string OnboardingUrl);
