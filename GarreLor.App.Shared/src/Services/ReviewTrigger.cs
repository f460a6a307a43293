namespace GarreLor.App.Shared.Services;

/// <summary>
/// The user action that led to asking for a store review.
/// </summary>
public enum ReviewTrigger
{
    FinishedReading,
    FrequentUse,
    HighRatingOrFavourite,
    PublishedStory,
}
