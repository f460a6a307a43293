namespace GarreLor.Shared.DTOs;

/// <summary>
/// Per-reader chapter rating row mirroring <c>ChapterRating</c>. The reader key (user id /
/// session id) is intentionally omitted from the export — it would either be redundant
/// (every row for authenticated users) or matter only to the operator's own state.
/// </summary>
public sealed record PersonalDataChapterRatingDto(
    int ChapterId,
    byte Value,
    int ChangeCount,
    DateTime CreatedAt,
    DateTime UpdatedAt);
