namespace GarreLor.Shared.DTOs.Admin;

/// <summary>
/// One node in the admin taxonomy tree — hierarchy data plus content
/// metadata (description, sort order, min-age, cover-style descriptor).
/// The flat /api/categories read (for shopper browse) reuses the same
/// rows but deliberately drops MinAge and CoverStyleDescriptor.
/// StoryCount is a live count of published stories in this category;
/// SubCategoryCount a live count of child categories. Drives the admin
/// tree view, the reorder UI, and the orphan-reassign guidance on delete.
/// </summary>
public class AdminCategoryDto
{
    public int Id { get; set; }
    /// <summary>
    /// Null marks a top-level category, so DisplayOrder and slug scoping then apply among the other
    /// top-level rows.
    /// </summary>
    public int? ParentCategoryId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public string? NameDe { get; set; }
    public string? Description { get; set; }
    public string? DescriptionDe { get; set; }
    /// <summary>
    /// Position among siblings with the same ParentCategoryId. A reorder rewrites it as list
    /// indices, so three siblings become 0, 1, 2 whatever their earlier values were.
    /// </summary>
    public int DisplayOrder { get; set; }
    public int? RecommendedMinAge { get; set; }
    public string? CoverStyleDescriptor { get; set; }
    /// <summary>
    /// Computed on read. UpsertAdminCategoryRequest has no field for this or SubCategoryCount.
    /// </summary>
    public int StoryCount { get; set; }
    public int SubCategoryCount { get; set; }

    /// <summary>
    /// Hero-image blob identity — see Story.HeroImageUrl for the same
    /// model: we store the safe BLOB NAME here, never a full Blob URL,
    /// so a leaked URL can't be re-pointed at the wrong account during
    /// staging clones. Null = no hero image yet.
    /// </summary>
    public string? HeroImageUrl { get; set; }

    /// <summary>
    /// Render-ready URL, emitted by the server on every response. For
    /// staging this is the local relative "/uploads/category/{id}.jpg";
    /// for production it's the absolute Blob URL. Read-only response
    /// field — never persisted, never accepted in request bodies.
    /// </summary>
    public string? HeroImageDisplayUrl { get; set; }
}
