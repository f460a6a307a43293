namespace GarreLor.Shared.DTOs;

/// <summary>
/// Rating envelope for a single story. Returned from the public endpoint (with <see cref="MyRating"/> null
/// for anonymous viewers) and from the rating POST/DELETE actions (with <see cref="MyRating"/> reflecting
/// the caller's latest vote).
/// </summary>
/// <param name="MyRating">The signed-in caller's current rating (1..10), or null when the caller hasn't rated.</param>
/// <param name="ChangeCount">Times the caller has changed their rating.</param>
/// <param name="Average">Mean of all ratings rounded to 1 decimal. Zero when no one has rated yet.</param>
/// <param name="RatingCount">Number of distinct users that have rated this story.</param>
public record StoryRatingDto(
    int?   MyRating,
    int    ChangeCount,
    double Average,
    int    RatingCount);
