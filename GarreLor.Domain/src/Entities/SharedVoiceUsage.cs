namespace GarreLor.Domain.Entities;

/// <summary>
/// One synthesis of a <b>shared</b> ElevenLabs voice, on behalf of a storyteller holding a
/// voice of their own. Credits are charged at the configured per-second ElevenLabs rate for
/// the clone account, and that rate times this row's measured seconds is what the clone
/// account is actually billed — so each event settles itself rather than waiting on the
/// weekly probe (shared-voice spike §2.5).
///
/// <para>Voice ownership is recorded here and on nothing else (§2.3) — never on Chapter, so
/// the several existing rows that copy a chapter's voice at construction (Continue, fork,
/// import, Nemesis seed, …) cannot carry the right through. There is one path in; it
/// entered carrying the right, and anything downstream reads this row rather than copying it.</para>
///
/// <para>Public, so the <c>/shared-voice/dashboard</c> page (§11) can show failures and their
/// status to non-admins — a payment-recovery and trust question, not an operator-only one.</para>
/// </summary>
public class SharedVoiceUsage
{
    /// <summary>
    /// Primary key; also the prefix of SpendKey.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The catalogue listing this usage paid for — what moderation and the dashboard reason
    /// in, per §1.8's "name things by what users reason about".
    /// Nullable: the catalogue came after some of this usage, and those rows still hold the
    /// right (§2 Open-item notes). They pay — spend still runs through
    /// <c>SharedVoiceSpendContract</c>, because the system keeps a ledger of every
    /// call it makes (BIBLE) — but build no reputation, and the §11.1 disclosure is what
    /// bounds the ceremony.
    /// </summary>
    public int? SharedVoiceListingId { get; set; }
    public SharedVoiceListing? Listing { get; set; }

    /// <summary>The voice synthesised — resolved at this row's creation, never again through a
    /// story copy (§2.3). Deleting the voice refuses while these exist: the failure rows must
    /// remain to show what happened ("own voice deleted"), not be cascaded away (§2.6).</summary>
    public int AuthorVoiceId { get; set; }

    /// <summary>The storyteller charged — the holder of the right at the moment their chapter's row was written (§17), which is why eligibility changes do not retroactively touch in-flight rows.</summary>
    public int PayerAuthorId { get; set; }

    /// <summary>The <b>clone account's</b> author (§2.5) — who is credited and who ElevenLabs bills. Denormalised from the voice's own listing so the weekly reconciliation reads the ElevenLabs-side total rather than the reader's credit ledger.</summary>
    public int OwnerAuthorId { get; set; }

    /// <summary>Same principle as <c>AiCallLog</c> surviving story deletion (§14.2.5) and <see cref="AuthorVoice"/>. The generating chapter can be deleted (forked §5.3, fix-forward rebuild) or never persisted (§17 open item), and this row ought to outlive it.</summary>
    public int StoryId { get; set; }

    /// <summary>
    /// Optional; may be missing when the generating audio or chapter was never saved or was
    /// deleted.
    /// </summary>
    public int? StoryAudioId { get; set; }
    public int? ChapterId { get; set; }

    /// <summary>
    /// Lifecycle of this usage; PendingOutcome adds the error category when one fired.
    /// </summary>
    public SharedVoiceUsageStatus Status { get; set; }

    /// <summary>The player's own category when one fired against this voice (§17 error category 4) — load-bearing only for §11.1 document retention. NULL for rows that never carried one.</summary>
    public SharedVoiceUsageOutcome? PendingOutcome { get; set; }

    /// <summary>
    /// Credits charged to the payer; later split into OwnerCreditsEarned plus PlatformCreditsKept
    /// at settlement.
    /// </summary>
    public int CreditsCharged { get; set; }

    /// <summary>Credits the clone account earns — its own cent per second of actual audio (§2.5.1), set at settlement rather than charge so a refunded row never pays anyone.</summary>
    public int OwnerCreditsEarned { get; set; }

    /// <summary>Designed to be <c>0</c> and asserted so in tests (§2.5.1).</summary>
    public int PlatformCreditsKept { get; set; }

    /// <summary>Credits taken at admission, measured self-settled (§2.5.1): there is no Grok endpoint that reports count-tokens (§9.2), and a tool-use request cannot be sized before it runs when the model's own picks determine its length (§7.2). Once charged this row cannot be cleaned up — only settled or refunded against — so unlike the player-RE count/charge split (§7.1), there is no equivalent of `RevertChapterSpendAsync` to call on admission back-out; each leg owns whether its own pipeline will still reach `Created`.</summary>
    public DateTime ChargedAtUtc { get; set; }

    /// <summary>
    /// <c>`{SharedVoiceUsage.Id}-charge`</c>, <c>-settle</c>, or <c>-refund</c> — one of
    /// these per row lifetime, at most (orphan reservations become refund events, §2.5.4).
    /// </summary>
    public string SpendKey { get; set; } = string.Empty;

    /// <summary><see cref="CreditsCharged"/> split by <see cref="OwnerCreditsEarned"/> + <see cref="PlatformCreditsKept"/> at the §2.5.1 ratio. NULL while still priced.</summary>
    public DateTime? SettledAtUtc { get; set; }

    /// <summary>
    /// Set when the charge is returned; a refunded row earns the owner nothing, and only one of
    /// settle or refund should be set.
    /// </summary>
    public DateTime? RefundedAtUtc { get; set; }
}
