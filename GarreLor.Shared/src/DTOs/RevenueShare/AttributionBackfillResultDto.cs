/*
 * Immutable result of an attribution backfill run: outcome and detail text, a dry-run flag, a date
 * window, counters for periods, days, events and rows written, and per-period and per-day detail
 * lists.
 */
using System;
using System.Collections.Generic;

namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Both window bounds are nullable, so a result may report no window at all.
/// </summary>
public sealed record AttributionBackfillResultDto(
    string Outcome,
    string Detail,
    bool DryRun,
    DateOnly? WindowStart,
    DateOnly? WindowEndExclusive,
    int PeriodsInWindow,
    int PeriodsEligible,
    int PeriodsSkippedStraddlingBoundary,
    int PeriodsSkippedAlreadyAttributed,
    int PeriodsEligibleButAlreadyClosed,
    int DaysScanned,
    int DaysSkippedAlreadyAttributed,
    int EventsRead,
    int InputsAggregated,
    int AttributionDayRowsWritten,
    int StoryAttributionDayRowsWritten,
    int PeriodTotalsUpserted,
    int ExclusionDaysUpserted,
    int RejectedClampedEvents,
    int SelfDealEventsExcluded,
    long MinutesAttributed,
    int DistinctRecipientAuthors,
    IReadOnlyList<AttributionBackfillPeriodDto> Periods,
    IReadOnlyList<AttributionBackfillDayDto> Days);
