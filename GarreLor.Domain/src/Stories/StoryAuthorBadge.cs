namespace GarreLor.Domain.Stories;

/// <summary>
/// The author badge on a published comment is only ever shown when the comment's AUTHOR is also
/// the badge holder. It never surfaces a pseudonym's real identity.
/// </summary>
public static class StoryAuthorBadge
{
    /// <summary>
    /// A pseudonym story has no badge holder, so its comments are never attributed to the real
    /// account.
    /// </summary>
    public static int? BadgeHolder(int storyAuthorId, int? storyPseudonymId)
        => storyPseudonymId is not null ? null : storyAuthorId;

    /// <summary>
    /// A null holder, as with a pseudonym story, never matches any comment author.
    /// </summary>
    public static bool IsHeldBy(int? badgeHolderAuthorId, int commentAuthorId)
        => badgeHolderAuthorId is { } holder && holder == commentAuthorId;
}
