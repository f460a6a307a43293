/*
 * Immutable positional records carry Stripe customer, subscription, invoice, Connect account and
 * payout details, plus an ElevenLabs block with a voice list, for an admin personal-data export;
 * they hold values only and share no state.
 */
using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// DTOs behind the personal-data admin export — Stripe processor-status blocks
/// and the ElevenLabs voice inventory.
/// </summary>
public sealed record PersonalDataStripeCustomerDto(
    string Email,
    string? Name,
    DateTime? CreatedAtUtc);

public sealed record PersonalDataStripeSubscriptionDto(
    string Status,
    DateTime? CurrentPeriodEndUtc,
    bool CancelAtPeriodEnd,
    DateTime? CanceledAtUtc);

public sealed record PersonalDataStripeInvoiceDto(
    string Status,
    long AmountPaid,
    string Currency,
    DateTime CreatedAtUtc);

public sealed record PersonalDataStripeConnectAccountDto(
    string Country,
    string DefaultCurrency,
    bool DetailsSubmitted,
    bool PayoutsEnabled,
    bool ChargesEnabled);

public sealed record PersonalDataStripePayoutDto(
    long Amount,
    string Currency,
    string Status,
    DateTime? ArrivalDateUtc,
    DateTime CreatedAtUtc);

/// <summary>
/// Unlike the flat Stripe records, this one pairs the processor status and a free-text note with
/// per-voice entries, so the voice list travels inside its block.
/// </summary>
public sealed record PersonalDataElevenLabsProcessorBlockDto(
    ExternalProcessorDsarStatus Status,
    string Note,
    IReadOnlyList<PersonalDataElevenLabsVoiceStatusDto> Voices);
