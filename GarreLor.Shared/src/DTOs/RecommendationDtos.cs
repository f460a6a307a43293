namespace GarreLor.Shared.DTOs;

/// <summary>
/// Feed card entry for one suggested story; the display fields after Source default to zero, empty
/// or false when a producer omits them.
/// </summary>
public sealed record RecommendationDto(
    int StoryId,
    string Slug,
    string Title,
    string CoverImageUrl,
    string AuthorName,
    double Score,
    string Source,
    // Display attrs so the feed card can show rating/category/audio meta
    // without an extra round-trip. Optional with defaults.
    double Rating = 0,
    int ReviewCount = 0,
    int ChapterCount = 0,
    string Category = "",
    bool HasAudio = false,
    bool IsAiGenerated = false);

/// <summary>
/// Slim export form of a suggestion, keeping only the scoring fields and when the score was
/// generated.
/// </summary>
public sealed record RecommendationCandidateExportDto(
    int StoryId,
    double Score,
    DateTime GeneratedAt,
    string Source);
