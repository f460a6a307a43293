namespace GarreLor.Domain.Entities;

/// <summary>
/// "Your voice reads this". The reader's own stable ElevenLabs
/// voice pairs with an existing per-story narration (the author's design) for a
/// generated pair. This entity is the reader's READ-STATE only: the author's audio is
/// never duplicated — playback serves it plus the near-complete source alignment
/// (<see cref="GarreLor.Domain.Audio.NarrationScriptKind.PersonalSceneAlignment"/>).
///
/// Paid technical/preserve-item work runs under its own purpose tag with the disclosed
/// per-minute cost, NEVER charged as a cosmetic voice clone — and an additional free
/// synthesis, consent fingerprint path, or safety-threshold relaxation is prohibited.
/// One row per (reader, story audio, voice) while a try exists; <i>another go</i> reuses
/// the voice and charges the cost again.
/// </summary>
public class PersonalNarration : BaseEntity
{
    /// <summary>
    /// Reader whose own voice is used; the charge lands on this author.
    /// </summary>
    public int ReaderAuthorId { get; set; }
    /// <summary>
    /// Story being narrated; denormalised alongside StoryAudioId.
    /// </summary>
    public int StoryId { get; set; }
    /// <summary>
    /// The author's existing narration that is reused; its audio is never copied.
    /// </summary>
    public int StoryAudioId { get; set; }
    /// <summary>The reader's own persistent cloned voice (the <c>personal_narration</c> purpose).</summary>
    public int AuthorVoiceId { get; set; }
    /// <summary>
    /// Progress of this attempt; PendingOutcome holds the final resolution.
    /// </summary>
    public PersonalNarrationStatus Status { get; set; }
    /// <summary>The authoritative explicit resolution for a read attempt — a recovable technical
    /// failure or the documented safety block — 1:1 where the caller is the actually
    /// chargeable author. Null while still running. Paid technical/preserve-item work never charges
    /// an audio preference; it is counted (and settled/refunded) through
    /// <c>PersonalCloneEconomy</c>.</summary>
    public PersonalNarrationOutcome? PendingOutcome { get; set; }
    /// <summary>Unguessable link token; set only once shared (explicit "share this listen" action).</summary>
    public string? ShareToken { get; set; } = null;
    /// <summary>When the reader started sharing. The elected share image must be
    /// COMPLETE AND READY — i.e. rendered the share — through the whole grace window; none → the
    /// link 404s until one is rendered. This removes the ordering hazard of "revoke at
    /// apply-timing / home grant instead". Null = not sharing. A completed read claims its deep
    /// (tier-3) listen ONLY via the client-presented round token redeemed against an image the
    /// claimant actually rendered. The request upgrades tier 2→3 dead-man-style (the author's
    /// unshare action grants immediately on their own 404) only while this continuity window
    /// holds; once it lapses with no complete ready elected share image, NOTHING resolves. The
    /// complete ready image IS the proof.</summary>
    public DateTime? ShareEnabledAtUtc { get; set; }
    /// <summary>Cents charged on the author's credit ledger at PLAY START; settled at delivery or refunded. 0 = nothing to pay (instant) / no-op.</summary>
    public int CreditsCharged { get; set; } = 0;
    /// <summary>
    /// When CreditsCharged was taken at play start; settlement or refund follows later.
    /// </summary>
    public DateTime ChargedAtUtc { get; set; }
    /// <summary>Idempotency — exactly one charge and at most one settle or refund per attempt.</summary>
    public string SpendKey { get; set; } = string.Empty;
    /// <summary>
    /// Set at delivery; only one of SettledAtUtc or RefundedAtUtc should ever be set for an
    /// attempt.
    /// </summary>
    public DateTime? SettledAtUtc { get; set; } = null;
    /// <summary>
    /// Set when the charge is returned; exclusive with SettledAtUtc.
    /// </summary>
    public DateTime? RefundedAtUtc { get; set; } = null;
}
