namespace GarreLor.Shared.DTOs;

/// <summary>
/// Per-story analytics row for an author.
/// </summary>
public sealed record AnalyticsAuthorStoryInsightDto(
    int StoryId,
    string Slug,
    string Title,
    int Views,
    int UniqueReaders,
    long DwellMs,
    int Finishes,
    double FinishRate);
