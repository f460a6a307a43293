using System;

namespace GarreLor.Domain.Entities.Social;

/// <summary>A connection to one social network.</summary>
public class SocialConnection
{
    public int Id { get; set; }
    public SocialNetwork Network { get; set; }
    public SocialConnectionStatus Status { get; set; }
    /// <summary>
    /// Master gate for any posting on this channel; ExtraStoriesEnabled only narrows it further.
    /// </summary>
    public bool Active { get; set; }
    public string? ExternalAccountId { get; set; }
    public string? ExternalAccountName { get; set; }
    /// <summary>
    /// Credentials stored in encrypted form only; null when none are stored.
    /// </summary>
    public byte[]? EncryptedTokenBlob { get; set; }
    /// <summary>
    /// Locale for this channel's post text.
    /// </summary>
    public string Locale { get; set; } = string.Empty;
    /// <summary>
    /// Per-connection opt-out for the extra-stories slot. Default <c>true</c>.
    /// Distinct from <c>Active</c> (the "is this channel posting at all" gate).
    /// </summary>
    public bool ExtraStoriesEnabled { get; set; } = true;
    public DateTime? LastUsedUtc { get; set; }
    public DateTime? LastErrorUtc { get; set; }
    /// <summary>
    /// Latest failure details, shown to the author; they pair with LastErrorUtc.
    /// </summary>
    public string? LastErrorMessage { get; set; }
    public DateTime CreatedUtc { get; set; }
    /// <summary>
    /// Audit timestamps for the connection row.
    /// </summary>
    public DateTime UpdatedUtc { get; set; }

    /// <summary>
    /// E2E-test: persisted flag (default false) marking rows seeded by
    /// end-to-end tests.
    /// </summary>
    public bool IsE2eTest { get; set; }
}
