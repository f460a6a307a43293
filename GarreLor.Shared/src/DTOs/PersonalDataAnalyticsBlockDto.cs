namespace GarreLor.Shared.DTOs;

/// <summary>
/// Caller-side analytics data: sessions, events, recommendation candidates.
/// </summary>
public sealed record PersonalDataAnalyticsBlockDto(IReadOnlyList<AnalyticsSessionExportDto> Sessions,
    IReadOnlyList<AnalyticsEventExportDto> Events,
    IReadOnlyList<RecommendationCandidateExportDto> Recommendations);
