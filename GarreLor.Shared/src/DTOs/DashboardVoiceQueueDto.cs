using System.Diagnostics.CodeAnalysis;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Voice queue snapshot.
/// </summary>
[SuppressMessage("Maintainability", "CA1515:Consider making public types internal",
    Justification = "DTO shipped to the mobile client wire contract")]
public sealed record DashboardVoiceQueueDto(int PendingReRecordRequests);
