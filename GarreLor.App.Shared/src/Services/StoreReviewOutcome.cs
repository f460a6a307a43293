namespace GarreLor.App.Shared.Services;

/// <summary>
/// What came of asking the platform to show a store review.
/// </summary>
public enum StoreReviewOutcome
{
    Requested,
    Launched,
    LaunchedAssumedComplete,
    Cancelled,
    Failed,
}
