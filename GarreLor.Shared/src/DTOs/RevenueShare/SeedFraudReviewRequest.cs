using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Body for an admin-initiated (authorId, storyId) entry into the
/// fraud review pipeline, carrying the amount in EUR cents under review.
/// </summary>
public sealed record SeedFraudReviewRequest(
    [property: JsonPropertyName("authorId")]      int AuthorId,
    [property: JsonPropertyName("storyId")]       int StoryId,
    [property: JsonPropertyName("amountEurCents")] long AmountEurCents);
