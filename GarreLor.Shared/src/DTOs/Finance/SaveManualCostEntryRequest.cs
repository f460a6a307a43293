/*
 * Immutable request carrying a manual cost entry to save.
 */
using System;

namespace GarreLor.Shared.DTOs.Finance;

/// <summary>
/// Unlike CostEntryDto, it has no Id, Source, Provenance or euro-cent amounts, only
/// original-currency amounts and an optional euro rate.
/// </summary>
public sealed record SaveManualCostEntryRequest(
    string ExternalKey,
    DateOnly PeriodMonth,
    string Category,
    string Description,
    string Dimension1,
    string Dimension2,
    long GrossAmountMinor,
    long DiscountAmountMinor,
    long NetAmountMinor,
    string Currency,
    decimal? FxRateToEur,
    decimal AllocationPercent);
