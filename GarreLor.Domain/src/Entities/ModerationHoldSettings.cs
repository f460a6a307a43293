namespace GarreLor.Domain.Entities;

/// <summary>
/// Admin-tunable guard period for first-time commenters.
///
/// Singleton row (Id = 1). When <see cref="CommentHoldNewAccountDays"/> &gt; 0, any
/// comment whose author's account is newer than that many days requires admin
/// approval before it becomes visible — not a silent delete, the author's own view
/// still shows the comment with a "pending review" placeholder. Set to 0 to disable.
///
/// Closes the per-comment-AI-call overhead for the very common "established author
/// comments once a week or so" case — AI moderation can stop running on the casual
/// commenter population without bot smell, while still catching bot waves at day-0.
/// </summary>
public sealed class ModerationHoldSettings : BaseEntity
{
    /// <summary>
    /// Lower bound for the day settings; 0 means the matching hold is off.
    /// </summary>
    public const int MinDays = 0;
    /// <summary>
    /// Upper bound for the day settings, one year; values outside MinDays..MaxDays should be
    /// rejected before saving.
    /// </summary>
    public const int MaxDays = 365;

    /// <summary>
    /// Days a commenter's account must have been alive before their comments stop
    /// being held. 0 disables the hold — gives bot waves time to surface via
    /// reports or admin oversight when set, while established authors still post without
    /// per-comment AI cost.
    /// </summary>
    public int CommentHoldNewAccountDays { get; set; }

    /// <summary>
    /// Also hold the first story/chapter a brand-new author ever publishes
    /// until an admin approves it. Stronger signal than comments: story imports through
    /// the public import endpoint are the cleanest bot vector and were getting
    /// auto-approved on day 0 when only comments were gated. Default true. Set false to
    /// return to the old policy of letting the import filters
    /// (<c>TextImportFilter</c>, <c>MultiChapterImportFilter</c>) plus the
    /// post-publish AI moderator be the only line of defense.
    /// </summary>
    public bool HoldFirstStoriesOfNewAuthors { get; set; } = true;

    /// <summary>
    /// The "new author" window in days. An author whose account is younger
    /// than this is treated as new for the story-hold gate; once past, every subsequent
    /// first story goes through the normal auto-approve path. Default 7. Distinct from
    /// <see cref="CommentHoldNewAccountDays"/> because comments are higher-volume per
    /// account than story publishes, so the two thresholds can legitimately diverge
    /// (keep comments at 7, narrow story holds to 1, or vice-versa).
    /// </summary>
    public int NewAuthorAccountDays { get; set; } = 7;

    /// <summary>
    /// When true (default), a comment whose username/pseudonym OR content contains a
    /// contact detail (from <c>ContactDetailSanitizer</c> find mode: emails,
    /// phone numbers, messenger handles) is held for admin review on first post,
    /// regardless of how established the author's account is. Intentionally aggressive
    /// for a young site — a real "good catch" email is rare, a recruiter spam email is
    /// the common case, and the AI content moderation already runs after publish, so
    /// legitimate-but-suspicious content still gets one out of hold anyway.
    /// </summary>
    public bool HoldCommentsWithContactDetails { get; set; } = true;

    /// <summary>UserId of the administrator who last saved these settings, if any.</summary>
    public string? UpdatedByUserId { get; set; }
}
