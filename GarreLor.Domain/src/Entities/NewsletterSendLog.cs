namespace GarreLor.Domain.Entities;

/// <summary>
/// One row per campaign send (e.g. a subscriber's daily digest). Each carries a
/// TOKEN-ONLY hashed pixel/click tag — the opaque <see cref="SendToken"/> identifies the
/// artifact instead of exposing its database id (long-standing GarreLor rule). Deliberately
/// has no <c>IsValid</c>-checked relationship to <see cref="NewsletterSubscription"/>: the
/// log is the audit trail that survives a subscription deletion. `UnsubscribedAt` is the
/// narrow exception — the persistent per-campaign subscription row is gone
/// by the time the recipient clicks the link, yet the ledger still attributes the audit
/// row to the campaign (and future <c>SourceCampaignId</c>-stamped promos). FK is only
/// declared against NewsletterSubscriptions because cascade-delete historically severed
/// the trail when a subscription was removed; we recorded it as SetNull is fine but
/// the simpler move is to leave the FK off and let the SubscriptionId stay a free
/// foreign key the admin UI uses to look stats up.
///
/// Open / click / per-story breakdown live here (token-indexed). Bounce / drop are populated
/// later from each provider's events API (SendGrid webhooks first). Permanent SMTP failures
/// stamp <see cref="FailureReason"/> for admin troubleshooting; transient failures stay eligible
/// for the existing retry path.
/// </summary>
public class NewsletterSendLog : BaseEntity
{
    /// <summary>
    /// Plain id, not a navigation with cascade, so the log outlives a deleted subscription and
    /// stays usable for stats lookup.
    /// </summary>
    public int SubscriptionId { get; set; }
    /// <summary>"campaign:daily-digest" today; still validated against the closed Campaigns kind registry before delivery.</summary>
    public string Kind { get; set; } = string.Empty;
    /// <summary>Start-of-day UTC of the send window. Useful for period filtering in the admin UI.</summary>
    public DateTime SendDay { get; set; }
    /// <summary>JSON array of story ids included in this send (chapter ids resolve up to their parent story).</summary>
    public string StoryIdsJson { get; set; } = "[]";
    /// <summary>Opaque hashed token embedded in the pixel + click CTAs.</summary>
    public string SendToken { get; set; } = string.Empty;

    /// <summary>Set on first pixel hit; null = not opened (dark envelope / blocked images).</summary>
    public DateTime? OpenedAt { get; set; }
    /// <summary>Set on first click record (any of this send's CTAs). The aggregate rate the admin card shows.</summary>
    public DateTime? ClickedAt { get; set; }
    /// <summary>Optional id of the story whose CTA was clicked first (= the most-engaged story of this send).</summary>
    public int? ClickedStoryId { get; set; }
    /// <summary>Human-readable reason populated on a permanent send failure; null for transient/retry rows.</summary>
    public string? FailureReason { get; set; }

    // ----- Bounce/drop, from each provider's events API (SendGrid webhooks first) -----

    /// <summary>Set on the provider's 'delivered' event (mailbox actually accepted), if the provider reports it.</summary>
    public DateTime? DeliveredAt { get; set; }
    /// <summary>Set on a hard/soft bounce event. <see cref="FailureReason"/> carries the provider's reason.</summary>
    public DateTime? BouncedAt { get; set; }
    /// <summary>Set on the provider's 'dropped' event — a policy-level suppression at the provider, distinct from a bounce.</summary>
    public DateTime? DroppedAt { get; set; }
    /// <summary>Set on a 'deferred' event — recipient temporarily unreachable, retry-eligible at the provider.</summary>
    public DateTime? DeferredAt { get; set; }
    /// <summary>Set on a 'spam report' / 'complaint' event — DO NOT silent-suppress; the operator reads this with priority because it's a deliverability fire.</summary>
    public DateTime? SpamReportedAt { get; set; }
    /// <summary>Set on a 'unsubscribe' event the app already supports locally; the webhook is a defense-in-depth backstop for cases that bypass the digest's own unsubscribe link.</summary>
    public DateTime? UnsubscribedAt { get; set; }

    /// <summary>Test/e2e-seeded row. Excluded from the admin UI by default.</summary>
    public bool IsE2eTest { get; set; }
}
