/*
 * A writing prompt with a slug, English title, blurb and email content, plus German versions, an
 * angle, imagery and preheaders. It has a category, a source kind and reference, a creator, a
 * release date, a season-finale flag, a score, and nullable publish and expiry times.
 */
using System;

namespace GarreLor.Domain.Entities;

public class WritingPrompt : BaseEntity
{
    public string Slug { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public string Blurb { get; set; } = string.Empty;

    public string EmailSubject { get; set; } = string.Empty;

    public string EmailBodyHtml { get; set; } = string.Empty;

    /// <summary>
    /// TitleDe and BlurbDe have no default and can be null, while the German email subject and body
    /// default to empty strings.
    /// </summary>
    public string TitleDe { get; set; }
    public string BlurbDe { get; set; }
    public string EmailSubjectDe { get; set; } = string.Empty;
    public string EmailBodyHtmlDe { get; set; } = string.Empty;

    public WritingPromptAngle Angle { get; set; }

    public string HeroImageUrl { get; set; }

    public string EmailPreheader { get; set; }
    public string EmailPreheaderDe { get; set; }

    public int CategoryId { get; set; }
    public Category Category { get; set; }

    public WritingPromptSourceKind SourceKind { get; set; }

    public string SourceRef { get; set; } = string.Empty;

    public string SourceTitle { get; set; } = string.Empty;

    public string CreatedBy { get; set; } = string.Empty;

    /// <summary>
    /// ReleaseDateUtc is required, while PublishedAt and ExpiresAt are nullable and stay null until
    /// they are set.
    /// </summary>
    public DateTime ReleaseDateUtc { get; set; }

    public bool IsSeasonFinale { get; set; }

    public double Score { get; set; }

    public DateTime? PublishedAt { get; set; }
    public DateTime? ExpiresAt { get; set; }

    public bool IsReportDisabled { get; set; }
}
