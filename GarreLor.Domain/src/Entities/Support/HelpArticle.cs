using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Support;

/// <summary>
/// Public-help documentation article. Body is Markdown.
/// </summary>
public class HelpArticle : BaseEntity
{
    /// <summary>
    /// Parent category key; each article belongs to exactly one category, and the navigation is
    /// required (null-forgiving default).
    /// </summary>
    public int HelpCategoryId { get; set; }
    public HelpCategory HelpCategory { get; set; } = null!;

    /// <summary>
    /// URL slug (e.g. <c>how-to-publish-a-story</c>). Lower-cased kebab-case; no leading slash.
    /// </summary>
    public string Slug { get; set; } = string.Empty;

    /// <summary>Optional German URL slug.</summary>
    public string? SlugDe { get; set; }

    /// <summary>
    /// English title is always required and is the fallback when TitleDe is null.
    /// </summary>
    public string Title { get; set; } = string.Empty;
    /// <summary>
    /// Optional German title. When null, the English <see cref="Title"/> is used.
    /// </summary>
    public string? TitleDe { get; set; }
    /// <summary>
    /// SEO meta description (&lt;=160 chars), emitted as the page meta tag and
    /// Open Graph description.
    /// </summary>
    public string? Summary { get; set; }
    /// <summary>
    /// Optional German translation of <see cref="Summary"/>. Falls back to English when null.
    /// </summary>
    public string? SummaryDe { get; set; }
    /// <summary>
    /// Optional German-language body. The English <see cref="BodyMarkdown"/> stays as the fallback.
    /// </summary>
    public string? BodyMarkdownDe { get; set; }
    /// <summary>
    /// English body is the required fallback; an empty string renders an empty article rather than
    /// falling through to German.
    /// </summary>
    public string BodyMarkdown { get; set; } = string.Empty;
    /// <summary>Sort within the category on the category index page.</summary>
    public int DisplayOrder { get; set; }
    /// <summary>
    /// New articles default to published, so an article created without setting this is public at
    /// once.
    /// </summary>
    public bool IsPublished { get; set; } = true;
    /// <summary>Surfaced/featured article within its category (used for articles listing).</summary>
    public bool IsFeatured { get; set; }

    /// <summary>
    /// E2E-test: persisted flag marking rows seeded by end-to-end tests so
    /// cleanup paths can target them.
    /// </summary>
    public bool IsE2eTest { get; set; }

    /// <summary>
    /// Feature-gate condition for conditional docs. When non-null/non-empty,
    /// the article is only shown while the named gate is active.
    /// </summary>
    public string? GatingFlag { get; set; }

    /// <summary>
    /// Audiences the article is hidden from. <c>None</c> keeps it visible to everyone.
    /// </summary>
    public HiddenChannelGroups HiddenChannelGroups { get; set; }
}
