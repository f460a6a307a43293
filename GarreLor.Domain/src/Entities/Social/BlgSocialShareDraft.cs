using System;

namespace GarreLor.Domain.Entities.Social;

/// <summary>
/// Platform share draft for a published blog article, with its review and posting state.
/// </summary>
public class BlgSocialShareDraft : BaseEntity
{
    /// <summary>
    /// Blog article this draft shares; one draft per article and network.
    /// </summary>
    public int BlgArticleId { get; set; }
    public SocialNetwork Network { get; set; }
    public int? ShortLinkId { get; set; }
    /// <summary>
    /// Review and posting state; ReviewedAt, PostedAt, ExternalPostId and FailureReason stay null
    /// until the matching step happens.
    /// </summary>
    public BlgSocialDraftStatus Status { get; set; }
    public string LinkUrl { get; set; } = string.Empty;
    public string DraftIntroText { get; set; } = string.Empty;
    public string? ReviewedBy { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public DateTime? PostedAt { get; set; }
    public string? ExternalPostId { get; set; }
    public string? FailureReason { get; set; }
}
