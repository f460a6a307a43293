namespace GarreLor.Shared.DTOs;

/// <summary>
/// Response for mark-all-read — how many notifications were flipped read.
/// </summary>
public record MarkAllReadResultDto(int MarkedRead);

/// <summary>
/// Body for merging legacy device reading progress, each entry tagged with its story id.
/// </summary>
public record MergeReadingProgressRequestDto(
    IReadOnlyList<MergeReadingProgressEntryDto> Entries);

/// <summary>
/// One legacy device reading-progress entry.
/// </summary>
public record MergeReadingProgressEntryDto(
    int StoryId,
    int PercentComplete,
    bool IsCompleted,
    int? Page = null,
    int? ChapterId = null,
    int? CharacterOffset = null,
    int? AudioPercentComplete = null,
    bool? IsAudioCompleted = null,
    int? ListeningChapterId = null,
    double? ListeningPositionSeconds = null);
