using System.Diagnostics.CodeAnalysis;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Moderation-pipeline snapshot: decided reports and resolved tickets over rolling 7- and
/// 30-day windows, plus the oldest open report and ticket (null when the queue is clean).
/// </summary>
[SuppressMessage("Maintainability", "CA1515:Consider making public types internal",
    Justification = "DTO shipped to the mobile client wire contract")]
public sealed record DashboardModerationThroughputDto(
    int ReportsDecided7d,
    int ReportsDecided30d,
    int TicketsResolved7d,
    int TicketsResolved30d,
    DateTime? OldestOpenReportUtc,
    DateTime? OldestOpenTicketUtc);
