namespace GarreLor.Domain.Entities.Social;

/// <summary>Insight fetch availability state.</summary>
public enum SocialInsightAvailability : byte
{
    NotAttempted = 0,
    Available = 1,
    ReconnectRequired = 2,
    Unsupported = 3,
    Failed = 4,
}

/// <summary>
/// How a social post was triggered. Manual = human clicked Post now;
/// Scheduled = the configured schedule fired;
/// CategoryPick = the category-pick lane fired.
/// </summary>
public enum SocialPostTriggerKind : byte
{
    /// <summary>
    /// Starts at 1, leaving zero as no valid trigger kind.
    /// </summary>
    Scheduled = 1,
    Manual = 2,
    CategoryPick = 3,
}

/// <summary>
/// Per-row disposition of a social post attempt.
/// </summary>
public enum SocialPostStatus : byte
{
    /// <summary>
    /// Zero is not a member, so an unset byte is not a valid disposition.
    /// </summary>
    Posted = 1,
    Failed = 2,
    Skipped = 3,
}
