/*
 * Immutable records that carry a finance overview: a monthly cost and revenue series,
 * allocated-cost breakdowns, settlement totals and data-quality notes, with every amount held as
 * whole euro cents.
 */
using System;
using System.Collections.Generic;

namespace GarreLor.Shared.DTOs.Finance;

// Values are euro cents as integers; no decimal amounts.
public sealed record FinanceMonthDto(
    DateOnly Month,
    long CostGrossEurCents,
    long CostDiscountEurCents,
    long CostAllocatedNetEurCents,
    long RevenueNetEurCents,
    bool HasEstimatedCost);

/// <summary>
/// One labelled slice of allocated net cost, reused by both the per-source and per-Azure-service
/// lists.
/// </summary>
public sealed record FinanceBreakdownSliceDto(string Label, long AllocatedNetEurCents);

public sealed record FinanceSettlementDto(
    long AdvancedEurCents,
    long InvoicedEurCents,
    long PaidEurCents,
    long OpenEurCents);

/// <summary>
/// EstimatedMonths and UnconvertibleRows are plain integer counts, not cent amounts.
/// </summary>
public sealed record FinanceDataQualityDto(
    string Source,
    DateTime? LastSuccessfulRunUtc,
    int EstimatedMonths,
    int UnconvertibleRows);

public sealed record FinanceOverviewDto(
    IReadOnlyList<FinanceMonthDto> Months,
    IReadOnlyList<FinanceBreakdownSliceDto> BySource,
    IReadOnlyList<FinanceBreakdownSliceDto> ByAzureService,
    FinanceSettlementDto Settlement,
    IReadOnlyList<FinanceDataQualityDto> DataQuality);
