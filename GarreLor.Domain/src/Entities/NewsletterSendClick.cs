namespace GarreLor.Domain.Entities;

/// <summary>
/// Per-(send-log, story) click record. A digest email renders one CTA per story
/// pointing at <c>/api/campaign/click/{shortId}?artifact=&lt;send-log-id&gt;&amp;story=&lt;story-id&gt;</c>;
/// the public click endpoint stamps a row here on each visit (idempotent — a second
/// click on the same link is a no-op). The aggregate <c>NewsletterSendLog.ClickedAt</c>
/// is set the same time, so the admin stats card's "click rate" reads straight off the
/// log without joining modules; this per-story table is the breakdown that powers the
/// per-story tooltip — "Chapter 3 of Goal was clicked Tuesday by 5 readers".
/// </summary>
public class NewsletterSendClick : BaseEntity
{
    /// <summary>
    /// Send log this click belongs to; with StoryId it identifies one CTA, so a repeat click on the
    /// same link adds no second row.
    /// </summary>
    public int SendLogId { get; set; }
    /// <summary>
    /// Story whose CTA was clicked, for the per-story breakdown.
    /// </summary>
    public int StoryId { get; set; }
    /// <summary>
    /// Time of the recorded click; stamped once with the log's aggregate ClickedAt.
    /// </summary>
    public DateTime ClickedAt { get; set; }
    /// <summary>Optional, for "which device did the recipient click on" splits.</summary>
    public string? UserAgent { get; set; }
}
