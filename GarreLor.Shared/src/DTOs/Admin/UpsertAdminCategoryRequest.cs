namespace GarreLor.Shared.DTOs.Admin;

/// <summary>
/// Create/update body for admin categories. Slug uniqueness is scoped
/// to the parent (two top-level, or two direct children of the same
/// parent, may not share a slug); the /api/admin/taxonomy/categories/check-slug
/// endpoint mirrors the exact same scoping.
/// </summary>
public class UpsertAdminCategoryRequest
{
    public int? ParentCategoryId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Unique only among siblings under the same ParentCategoryId. Changing the parent can
    /// therefore make a previously valid slug collide.
    /// </summary>
    public string Slug { get; set; } = string.Empty;
    public string? NameDe { get; set; }
    public string? Description { get; set; }
    public string? DescriptionDe { get; set; }
    public int DisplayOrder { get; set; }
    public int? RecommendedMinAge { get; set; }
    public string? CoverStyleDescriptor { get; set; }
}
