/*
 * Records carrying a chapter rating request and the resulting rating summary.
 */
namespace GarreLor.Shared.DTOs;

public record RateChapterRequestDto(int Value);

public record ChapterRatingDto(int ChapterId, int? MyRating, int ChangeCount, double Average, int RatingCount);
