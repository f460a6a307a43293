namespace GarreLor.App.Shared.Services;

/// <summary>
/// Reading and listening progress for one story, kept for a reader who is not signed in.
/// </summary>
public sealed record AnonymousReadingProgressEntry(
    int StoryId,
    int PercentComplete,
    bool IsCompleted,
    DateTime LastReadAt,
    int? LastReadPage = null,
    int? LastReadChapterId = null,
    int? LastReadCharacterOffset = null,
    int AudioPercentComplete = 0,
    bool IsAudioCompleted = false,
    DateTime? LastListenedAt = null,
    int? LastListenedChapterId = null,
    double? LastListenedPositionSeconds = null);
