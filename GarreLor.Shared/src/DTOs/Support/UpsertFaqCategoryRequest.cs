/*
 * Carries what an admin sends to create or replace one FAQ category: an English name and
 * description with optional German copies, an icon name, a sort position and a hidden switch.
 */
namespace GarreLor.Shared.DTOs.Support;

/// <summary>
/// POST/PUT body for admin FAQ-category upsert.
/// </summary>
public class UpsertFaqCategoryRequest
{
    public string Slug { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? NameDe { get; set; }
    public string? Description { get; set; }
    public string? DescriptionDe { get; set; }
    public string? IconName { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsHidden { get; set; }

    public UpsertFaqCategoryRequest() { }

    /// <summary>
    /// Assigns each argument to its property unchanged, with no checks or trimming.
    /// </summary>
    public UpsertFaqCategoryRequest(
        string slug,
        string name,
        string? nameDe,
        string? description,
        string? descriptionDe,
        string? iconName,
        int displayOrder,
        bool isHidden)
    {
        Slug = slug;
        Name = name;
        NameDe = nameDe;
        Description = description;
        DescriptionDe = descriptionDe;
        IconName = iconName;
        DisplayOrder = displayOrder;
        IsHidden = isHidden;
    }
}
