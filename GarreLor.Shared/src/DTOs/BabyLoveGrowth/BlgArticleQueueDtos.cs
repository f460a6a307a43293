using GarreLor.Domain.BabyLoveGrowth;
using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs.BabyLoveGrowth;

/// <summary>One page of the BLG draft-review queue; Total counts all matching rows.</summary>
public class BlgArticleListPageDto
{
    public IReadOnlyList<BlgArticleSummaryDto> Rows { get; set; } = Array.Empty<BlgArticleSummaryDto>();
    public int Total { get; set; }
}

/// <summary>One queue row with its guardrail finding counts.</summary>
public class BlgArticleSummaryDto
{
    public long ExternalId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string LanguageCode { get; set; } = string.Empty;
    public string? SeedKeyword { get; set; }
    public BlgArticleStatus Status { get; set; }
    public DateTime ReceivedAt { get; set; }
    public DateTime? ApprovalInvalidatedAt { get; set; }
    public int BlockingCount { get; set; }
    public int WarningCount { get; set; }
    /// <summary>True when the guardrail scanner has not run on this article yet.</summary>
    public bool NotEvaluated { get; set; }
}

/// <summary>
/// Full review detail of one article. ContentHash is echoed back with a decision so the server
/// can refuse a decision on content that changed since it was shown.
/// </summary>
public class BlgArticleDetailDto
{
    public long ExternalId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public string LanguageCode { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public BlgArticleStatus Status { get; set; }
    public string? SeedKeyword { get; set; }
    public string ContentHtml { get; set; } = string.Empty;
    public string ContentHash { get; set; } = string.Empty;
    public DateTime ReceivedAt { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public string? ReviewedBy { get; set; }
    public DateTime? ApprovalInvalidatedAt { get; set; }
    public string? PublishedUrl { get; set; }
    public string? FailureReason { get; set; }
    public string? ImageRehostFailureReason { get; set; }
    public string? TranslationLanguage { get; set; }
    public string? TranslationSlug { get; set; }
    public string? TranslationFailureReason { get; set; }
    public bool GuardrailsNotEvaluated { get; set; }
    public IReadOnlyList<GuardrailFinding> GuardrailFindings { get; set; } = Array.Empty<GuardrailFinding>();
    public IReadOnlyList<BlgGuardrailOverrideDto> GuardrailOverrides { get; set; } = Array.Empty<BlgGuardrailOverrideDto>();
    /// <summary>Finding codes whose admin override flag is on, recomputed on every fetch.</summary>
    public IReadOnlyList<string> FlagSuppressedCodes { get; set; } = Array.Empty<string>();
    public IReadOnlyList<BlgSocialShareDraftDto> SocialShareDrafts { get; set; } = Array.Empty<BlgSocialShareDraftDto>();
}

/// <summary>One recorded admin override of a blocking finding.</summary>
public class BlgGuardrailOverrideDto
{
    public string Code { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public string? OverriddenBy { get; set; }
    public DateTime OverriddenAt { get; set; }
}

/// <summary>Auto-publish flag; IsPreview is true before the gate's effective-from date.</summary>
public class BlgAutoPublishFlagDto
{
    public bool Enabled { get; set; }
    public bool IsPreview { get; set; }
}

/// <summary>One blocking finding's admin override switch.</summary>
public class BlgOverrideFlagDto
{
    public string Code { get; set; } = string.Empty;
    public bool Enabled { get; set; }
    public bool IsPreview { get; set; }
}

public class BlgOverrideFlagsDto
{
    public IReadOnlyList<BlgOverrideFlagDto> Flags { get; set; } = Array.Empty<BlgOverrideFlagDto>();
}

/// <summary>Request body that flips one finding's override switch.</summary>
public class BlgOverrideFlagUpdateDto
{
    public bool Enabled { get; set; }
}
