namespace GarreLor.Shared.DTOs;

/// <summary>
/// User's reading progress on a Story (v1.3 — adds audio fields).
///
/// Reading position is kept as a percent, a page, a chapter and a character offset.
/// Audio progress (AudioPercentComplete, listen position) is tracked alongside it.
/// </summary>
public record MyStoryReadingProgressDto(
    int StoryId,
    int PercentComplete,
    bool IsCompleted,
    DateTime LastReadAt,
    DateTime? CompletedAt,
    int? LastReadPage = null,
    int? LastReadChapterId = null,
    int? LastReadCharacterOffset = null,
    // v1.3 audio fields — default 0/false/null so v1.2 callers unaffected.
    int AudioPercentComplete = 0,
    bool IsAudioCompleted = false,
    DateTime? AudioCompletedAt = null,
    DateTime? LastListenedAt = null,
    int? LastListenedChapterId = null,
    double? LastListenedPositionSeconds = null);

/// <summary>
/// Story with progress info (v1.3 adds audio fields mirroring MyStoryReadingProgressDto).
/// </summary>
public record StoryWithProgressDto(
	StoryDto Story,
	int PercentComplete,
	bool IsCompleted,
	DateTime LastReadAt,
	DateTime? CompletedAt,
	int? LastReadPage = null,
	int? LastReadChapterId = null,
	int? LastReadCharacterOffset = null,
	int AudioPercentComplete = 0,
	bool IsAudioCompleted = false,
	DateTime? AudioCompletedAt = null,
	DateTime? LastListenedAt = null,
	int? LastListenedChapterId = null,
	double? LastListenedPositionSeconds = null);
