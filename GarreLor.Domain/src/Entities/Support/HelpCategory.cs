using System.Collections.Generic;
using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Support;

/// <summary>
/// Public-help grouping. Articles branch by category; categories themselves can
/// be hidden (drafted) until ready to ship.
/// </summary>
public class HelpCategory : BaseEntity
{
    /// <summary>
    /// URL slug for the category landing page; the same lower-cased kebab-case shape as
    /// HelpArticle.Slug.
    /// </summary>
    public string Slug { get; set; } = string.Empty;
    /// <summary>
    /// English name is required and is the fallback when NameDe is null.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Optional German translation of <see cref="Name"/>. When null, the English name is used.
    /// </summary>
    public string? NameDe { get; set; }
    /// <summary>
    /// SEO meta description for the category landing page (&lt;=160 chars).
    /// </summary>
    public string? Description { get; set; }
    /// <summary>
    /// Optional German translation of <see cref="Description"/>. Falls back to English when null.
    /// </summary>
    public string? DescriptionDe { get; set; }
    /// <summary>Optional Bootstrap icon name shown next to the category heading.</summary>
    public string? IconName { get; set; }
    /// <summary>Sort order on the help home page (lower first).</summary>
    public int DisplayOrder { get; set; }
    /// <summary>Hidden categories 404 publicly but stay visible to admins.</summary>
    public bool IsHidden { get; set; }

    /// <summary>
    /// Audience gate: which kind of visitor may see the category.
    /// </summary>
    public RequiredAudience RequiredAudience { get; set; }

    /// <summary>
    /// E2E-test: persisted flag (default false). Mirrors the same column on
    /// <see cref="HelpArticle.IsE2eTest"/>.
    /// </summary>
    public bool IsE2eTest { get; set; }

    /// <summary>
    /// Articles in this category; the index page orders them by HelpArticle.DisplayOrder.
    /// </summary>
    public ICollection<HelpArticle> Articles { get; set; } = new List<HelpArticle>();
}
