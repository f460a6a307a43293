/*
 * Immutable record of one cost entry: its month, classification, amounts in minor units of its own
 * currency and in euro cents, an optional rate to euros and an allocation share.
 */
using System;

namespace GarreLor.Shared.DTOs.Finance;

/// <summary>
/// InvoicedOnInvoiceId is nullable, so an entry can carry no invoice reference.
/// </summary>
public sealed record CostEntryDto(
    int Id,
    DateOnly PeriodMonth,
    string Source,
    string Category,
    string Description,
    string Dimension1,
    string Dimension2,
    long GrossAmountMinor,
    long DiscountAmountMinor,
    long NetAmountMinor,
    string Currency,
    decimal? FxRateToEur,
    long GrossEurCents,
    long DiscountEurCents,
    long NetEurCents,
    decimal AllocationPercent,
    string Provenance,
    string ExternalKey,
    int? InvoicedOnInvoiceId);
