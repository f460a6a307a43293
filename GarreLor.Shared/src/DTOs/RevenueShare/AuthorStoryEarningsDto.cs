namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Properties:
/// StoryId — Story primary key.
/// StoryTitle — human-readable name displayed on Earnings grid + CSV.
/// StorySlug — URL-safe identifier for deep-linking the row back to
/// /stories/{slug} from the Earnings UI.
///
/// EstimatedAdNetEurCents — sum of AdImpression.EstimatedAdNetEurCents for
/// this story in the requested date range. An estimate,
/// not a finalised payout figure.
///
/// FirstImpressionAtUtc / LastImpressionAtUtc — UTC timestamps of the first
/// and last impression in the range; null when there were none.
///
/// UnpricedImpressionCount — number of AdImpression rows that had no matching
/// price at estimation time, so authors see a "pending pricing"
/// signal rather than silence.
/// </summary>
public sealed record AuthorStoryEarningsDto(
    int StoryId,
    string StoryTitle,
    string StorySlug,
    long EstimatedAdNetEurCents,
    DateTime? FirstImpressionAtUtc,
    DateTime? LastImpressionAtUtc,
    int UnpricedImpressionCount = 0);
