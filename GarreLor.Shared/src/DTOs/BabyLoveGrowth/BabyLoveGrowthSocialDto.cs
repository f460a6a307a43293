using GarreLor.Domain.Entities.Social;

namespace GarreLor.Shared.DTOs.BabyLoveGrowth;

/// <summary>Read shape for the BLG social auto-post card. No privacy fields.</summary>
public class BlgSocialAutoPostFlagDto
{
    /// <summary>
    /// Enabled and IsPreview together give three panel states: Off, About-to-start, and On.
    /// </summary>
    public bool Enabled { get; set; }
    /// <summary>True until the gate's effective-from date — the panel shows About-to-start
    /// instead of Off during that window.</summary>
    public bool IsPreview { get; set; }
}

/// <summary>A BLG-derived share draft. LinkUrl points at the blog post, or is empty when
/// no public link is known. DraftIntroText is the editable share-rider overlay.</summary>
public class BlgSocialShareDraftDto
{
    public int Id { get; set; }
    public SocialNetwork Network { get; set; }
    public BlgSocialDraftStatus Status { get; set; }
    /// <summary>
    /// Never null; an empty string means no public link is known, so consumers must check for
    /// empty, not null.
    /// </summary>
    public string LinkUrl { get; set; } = string.Empty;
    public string DraftIntroText { get; set; } = string.Empty;
    /// <summary>
    /// Reviewer and review time stay null while the draft is Pending.
    /// </summary>
    public string? ReviewedBy { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public DateTime? PostedAt { get; set; }
    /// <summary>
    /// Set only after a successful post; FailureReason holds the error when posting did not go
    /// through.
    /// </summary>
    public string? ExternalPostId { get; set; }
    public string? FailureReason { get; set; }
}

public class BlgSocialShareDraftIntroUpdateDto
{
    /// <summary>Empty or whitespace clears the overlay.</summary>
    public string IntroText { get; set; } = string.Empty;
}
