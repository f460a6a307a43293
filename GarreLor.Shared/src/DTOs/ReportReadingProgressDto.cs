namespace GarreLor.Shared.DTOs;

/// <summary>
/// Transport shape for a reader's progress report. The client reports primitives;
/// the server applies the completion rules.
/// </summary>
/// <param name="PercentComplete">Cumulative reading depth, 0..100.</param>
/// <param name="IsCompleted">True once the reader has reached the end of the book.</param>
/// <param name="Page">Page index when the reader reports one; null when it did not.</param>
/// <param name="ChapterId">Current chapter id when the reader reports one; null when it did not.</param>
/// <param name="CharacterOffset">Character offset within the current chapter; null when unavailable.</param>
/// <param name="AudioPercentComplete">Cumulative audiobook depth in whole percent (0..100); null when not reported.</param>
/// <param name="IsAudioCompleted">True once the listener has played to the end of the title; null when not reported.</param>
/// <param name="ListeningChapterId">The chapter being played at report time; null when not reported.</param>
/// <param name="ListeningPositionSeconds">Position within <paramref name="ListeningChapterId"/>'s chapter; null when not reported.</param>
public record ReportReadingProgressDto(
    int PercentComplete,
    bool IsCompleted,
    int? Page = null,
    int? ChapterId = null,
    int? CharacterOffset = null,
    int? AudioPercentComplete = null,
    bool? IsAudioCompleted = null,
    int? ListeningChapterId = null,
    double? ListeningPositionSeconds = null);
