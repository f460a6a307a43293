namespace GarreLor.App.Shared.Services;

/// <summary>
/// A reading or listening progress update stored locally until it can be
/// sent to the server.
/// </summary>
public sealed record PendingProgressWrite(
    int StoryId,
    int PercentComplete,
    bool IsCompleted,
    int? Page,
    DateTime EnqueuedAt,
    int? ChapterId = null,
    int? CharacterOffset = null,
    int? AudioPercentComplete = null,
    bool? IsAudioCompleted = null,
    int? ListeningChapterId = null,
    double? ListeningPositionSeconds = null);
