namespace GarreLor.Domain.Entities;

/// <summary>
/// A story creator's explicit offer to share one of their own ElevenLabs voices with the
/// community (shared-voice spike §2.8). Holding a voice at all is what makes it sharable —
/// the two lifetimes are introductory tiers. This listing is a deliberate action on top of
/// that, the same way publishing a game is deliberate on top of holding a purchased one.
///
/// <para>Keyed on Author, not a storage target (§2.2/§2.6): the owner usually has one voice
/// per story but can share one voice on a story they did not create, so the listing lives
/// beside the voice rather than inside either container.</para>
/// </summary>
public class SharedVoiceListing
{
    /// <summary>
    /// Primary key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Voice offered; deleting the voice deletes this listing.
    /// </summary>
    public int AuthorVoiceId { get; set; }
    /// <summary>The voice this listing offers. Cascades — a deleted voice takes its listing with it; prior usage rows survive on the denormalised ids, as with the voice itself (§2.2).</summary>
    public AuthorVoice Voice { get; set; } = null!;

    /// <summary>
    /// The author whose ElevenLabs sub-account holds the cloned voice, named by name per
    /// the §1.6 foreign-key-from-a-pooled-list rule. Usage accounting keys off this, not
    /// off the Story's own author: next-author-node mode already voices other authors'
    /// segments on one story, and a story's createdBy may have nothing to do with whose
    /// synthesis of this voice a payment funded.
    /// </summary>
    public int OwnerAuthorId { get; set; }
    /// <summary>
    /// Owner account that is credited for usage of the voice.
    /// </summary>
    public Author Owner { get; set; } = null!;

    /// <summary>
    /// Review state of the listing; independent of HasDemo.
    /// </summary>
    public SharedVoiceListingStatus Status { get; set; }

    /// <summary>
    /// Whether the submitter supplied a demo line (§2.8). Independent of
    /// <see cref="Status"/>: a listing can sit PendingReview for a week, and the catalogue
    /// card's grayed-preview state has to tell "the creator hasn't recorded one" apart from
    /// "an admin hasn't approved it yet". Moderation generates only text, never audio (§2.8),
    /// so this is the ONLY audio check the public gets — enforced server-side at the POST.
    /// </summary>
    public bool HasDemo { get; set; } = false;

    /// <summary>
    /// Test/e2e-seeded row. Excluded from production moderation queries.
    /// </summary>
    public bool IsE2eTest { get; set; }

    /// <summary>
    /// When the submitter accepted the sharing disclosure in this request (§2.8, the
    /// AI-training clause). Checkpointed here so the "claw back everything, forever"
    /// exception (§17) can later be exercised for accounting, taxes, or user rights.
    /// Null whenever <see cref="SharingConsentTextVersion"/> is 0.
    /// </summary>
    public DateTime? SharingConsentAcceptedAtUtc { get; set; }

    /// <summary>Which revision of the sharing-consent disclosure the submitter agreed to; 0 = did not enrol at all (a share without voice consent is void, §2.10). Bumping <c>TextLegal.SharedVoiceDisclosureVersion</c> is what creates a new clawback trigger.</summary>
    public int SharingConsentTextVersion { get; set; } = 0;

    /// <summary>The admin who last moved this listing through review; null until a full Administrator acts. Suspension can also happen, so this is "last actor" rather than "reviewer".</summary>
    public string? ReviewedByUserId { get; set; }
    /// <summary>
    /// Set together with ReviewedByUserId on each review action.
    /// </summary>
    public DateTime? ReviewedAtUtc { get; set; }
    /// <summary>
    /// Filled when a review rejects the listing.
    /// </summary>
    public string? RejectionReason { get; set; }
    /// <summary>
    /// Filled when the listing is suspended.
    /// </summary>
    public string? SuspendedReason { get; set; }

    /// <summary>
    /// Creation and last-change times, in UTC.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; }
    public DateTime UpdatedAtUtc { get; set; }

    /// <summary>The robot-voice preset name, snapshotted (§1.6.1). A slug, not a path — mirrors the existing fields on this entity.</summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>BCP-47, on which the preset assignment (§2.7.1) keys.</summary>
    public string Language { get; set; } = string.Empty;
}
