using GarreLor.Domain.Age;

namespace GarreLor.Domain.Entities;

/// <summary>
/// A guardian-verification request for a minor author. Persists even
/// after a successful verification so the verified guardian's email stays on file for
/// future storytale category unlocks (e.g. Age-Gap 13–17).
/// </summary>
public class ParentalConsent : BaseEntity
{
    /// <summary>
    /// Minor author the guardian verification is for.
    /// </summary>
    public int AuthorId { get; set; }
    public Author Author { get; set; } = null!;
    /// <summary>
    /// Guardian address; kept after verification for later category unlocks.
    /// </summary>
    public string GuardianEmail { get; set; } = string.Empty;
    /// <summary>
    /// Verification channel; new requests default to the email link.
    /// </summary>
    public string Method { get; set; } = "email-link";
    /// <summary>
    /// Current state of the request; rows stay after verification rather than being deleted.
    /// </summary>
    public ParentalConsentStatus Status { get; set; }
    /// <summary>SHA-512 of the raw verification token. Raw value goes in the email link, this in the DB.</summary>
    public string? VerificationTokenHash { get; set; }
    /// <summary>
    /// Token deadline; a link used after this time should not verify.
    /// </summary>
    public DateTime? TokenExpiresAt { get; set; }
    /// <summary>
    /// When the request was made.
    /// </summary>
    public DateTime RequestedAt { get; set; }
    /// <summary>
    /// Set once verification succeeds; null while pending.
    /// </summary>
    public DateTime? VerifiedAt { get; set; }
    /// <summary>Requesting IP, kept as a small audit-trail addition.</summary>
    public string? ActorIp { get; set; }
}
