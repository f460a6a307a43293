namespace GarreLor.Domain.Entities;

/// <summary>
/// A comment attached to a single chapter page. ParagraphId is stored as a stable
/// content-derived slug hashed from the paragraph's normalized text rather than the
/// source's positional anchor, so an admin editing the chapter shifts paragraph
/// positions without orphaning already-collected comments on neighbouring lines.
/// </summary>
public class PageComment : BaseEntity
{
    /// <summary>
    /// Display name shown with the comment.
    /// </summary>
    public string AuthorName { get; set; } = string.Empty;
    public string AvatarUrl { get; set; } = string.Empty;
    /// <summary>
    /// Like counter shown with the comment; each like is also recorded as a PageCommentLike row, so
    /// the two should stay in step.
    /// </summary>
    public int Likes { get; set; }
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// Content-derived paragraph slug, so edits that shift paragraph positions do not move comments
    /// to other lines.
    /// </summary>
    public string ParagraphId { get; set; } = string.Empty;

    /// <summary>
    /// Exact-phrase anchor: the comment's snapshot of the clicked phrase,
    /// set in raw code points. Across a later chapter re-publish the (start, end)
    /// offsets shift with the text (that is the hallucination defense); the COMMENT
    /// relocates via <see cref="PhraseAnchorLocator"/> using this snapshot as the
    /// needle, and returns to its exact spot only when a re-publish makes it verbatim
    /// again. Null for paragraph comments and for comments written before the feature.
    /// </summary>
    public string? QuoteText { get; set; }

    /// <summary>
    /// Raw code-point offset into the chapter's indexable content string plus
    /// normalization v<see cref="PhraseAnchorNormalization.Version"/> (inclusive start,
    /// snapshot captured at comment time). v1 only - materialization re-runs on
    /// publish, there is no serving-time adapter. All three quote columns are
    /// null together, always.
    /// </summary>
    public int? QuoteStartOffset { get; set; }

    /// <summary>Exclusive end of the anchored phrase. Null whenever QuoteStartOffset is.</summary>
    public int? QuoteEndOffset { get; set; }

    /// <summary>
    /// Soft-delete flag; the row stays so replies and likes keep their parent.
    /// </summary>
    public bool IsDeleted { get; set; } = false;

    /// <summary>
    /// Test/e2e-seeded row. Excluded from the public reveals / recent-reveals /
    /// daily-limit gates and hidden from admin/author pages by default.
    /// </summary>
    public bool IsE2eTest { get; set; }

    /// <summary>
    /// Chapter the comment sits on; page grouping and loading key off this.
    /// </summary>
    public int ChapterId { get; set; }
    public Chapter Chapter { get; set; } = null!;

    /// <summary>
    /// Commenting author; also the key for account-age holds and daily limits.
    /// </summary>
    public int AuthorId { get; set; }
    public Author Author { get; set; } = null!;

    /// <summary>
    /// When set, this comment is a reply to <see cref="ParentPageComment"/> rather
    /// than a top-level paragraph comment — the page for paragraph-grouping and
    /// load, but rendered nested under its root comment. Null for top-level comments.
    /// A reply carries its own <see cref="ParagraphId"/> (the root's is inherited) so
    /// any paragraph endpoint that happens to return it still works.
    /// </summary>
    public int? ParentPageCommentId { get; set; }
    /// <summary>
    /// Parent of a reply; null for a top-level comment.
    /// </summary>
    public PageComment? ParentPageComment { get; set; }
    /// <summary>
    /// Replies rendered nested under this comment.
    /// </summary>
    public ICollection<PageComment> Replies { get; set; } = new List<PageComment>();

    /// <summary>
    /// Set by the inline Grok-moderation pass on submission. Null until the pass runs (comments
    /// saved before the moderation switch-on, or saved while moderation was disabled, stay null
    /// and remain user-visible, matching the posture the backfill used before moderation was
    /// removed); once moderated, Flag / KeepHidden comments are hidden from non-admin viewers,
    /// the author's own view, the daily comment limit, and the public recent-reveals list until
    /// an admin reviews them.
    /// </summary>
    public string? ModerationDecision { get; set; }

    /// <summary>When the moderation pass last ran on this comment. Null = never checked.</summary>
    public DateTime? ModerationCheckedAt { get; set; }

    /// <summary>Run id of the last pass, carried across a lost alert so the follow-up /resolve resume names the same pass instead of cutting a misattributed fresh id.</summary>
    public string? ModerationCorrelationId { get; set; }

    /// <summary>
    /// True when an admin has permanently disabled reporting on this comment (see the
    /// <c>/admin/reviews</c> page). Once set, the public POST /unified-report endpoint
    /// rejects new reports on this comment outright — anti-vandalism against a stuck
    /// num_reports counter. Lives under <see cref="GarreLor.Domain.Entities.BaseEntity"/>'s
    /// audit conventions so the admin endpoint stamps DateUpdated for who-to-blame.
    /// </summary>
    public bool IsReportDisabled { get; set; } = false;

    /// <summary>
    /// Per-paragraph moderation severity for hate-class signals (max of hate +
    /// hate/threatening). Schema stays per-comment (mirrors the
    /// PageComment.ModerationSeverity* columns), but the
    /// scan loop now iterates the chapter's paragraphs in a single
    /// omni-moderation request and writes the per-paragraph severities here so
    /// the admin /moderation view can show WHICH paragraph tripped the flag
    /// instead of just the comment-level summary.
    ///
    /// Range 0-10 normalised ("likely visible to user as ★") — same scale as
    /// the per-comment columns below.
    /// </summary>
    public byte? ModerationSeverityHate { get; set; }

    /// <summary>
    /// Max severity in the paragraph across self-harm / self-harm-intent /
    /// self-harm-instructions. 0-10 normalised.
    /// </summary>
    public byte? ModerationSeveritySelfHarm { get; set; }

    /// <summary>
    /// Max severity in the paragraph across sexual / sexual-minors. 0-10
    /// normalised.
    /// </summary>
    public byte? ModerationSeveritySexual { get; set; }

    /// <summary>
    /// Max severity in the paragraph across violence / violence-graphic. 0-10
    /// normalised.
    /// </summary>
    public byte? ModerationSeverityViolence { get; set; }
}
