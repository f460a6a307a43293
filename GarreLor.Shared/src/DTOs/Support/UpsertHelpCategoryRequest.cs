using GarreLor.Domain.Entities.Support;

namespace GarreLor.Shared.DTOs.Support;

/// <summary>
/// POST/PUT body for admin help-category upsert. All text fields are
/// user-supplied plaintext; the server HTML-encodes on output. The schema only
/// keeps a German column for non-English admins; English IS the base so
/// <see cref="Name"/>/<see cref="Description"/> populate the unsuffixed columns.
/// </summary>
public class UpsertHelpCategoryRequest
{
    public string Slug { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Null on a De field means no German text is supplied; the unsuffixed English value is the
    /// base.
    /// </summary>
    public string? NameDe { get; set; }
    public string? Description { get; set; }
    public string? DescriptionDe { get; set; }
    public string? IconName { get; set; }
    /// <summary>
    /// Ordering key within the list; nothing here constrains its range or requires it to be unique.
    /// </summary>
    public int DisplayOrder { get; set; }
    public bool IsHidden { get; set; }

    /// <summary>
    /// Optional access gate. Set to Developer/Management/Moderation on the
    /// three staff-side categories so they only surface in the helpdesk
    /// picker for authors holding the matching permission. Defaults to the
    /// enum's zero value so regular categories stay visible to everyone.
    /// </summary>
    public RequiredAudience RequiredAudience { get; set; }

    /// <summary>
    /// Parameterless constructor for body binding; RequiredAudience then takes the enum's zero
    /// value, the same as the constructor's default parameter.
    /// </summary>
    public UpsertHelpCategoryRequest() { }

    public UpsertHelpCategoryRequest(
        string slug,
        string name,
        string? nameDe,
        string? description,
        string? descriptionDe,
        string? iconName,
        int displayOrder,
        bool isHidden,
        RequiredAudience requiredAudience = default)
    {
        Slug = slug;
        Name = name;
        NameDe = nameDe;
        Description = description;
        DescriptionDe = descriptionDe;
        IconName = iconName;
        DisplayOrder = displayOrder;
        IsHidden = isHidden;
        RequiredAudience = requiredAudience;
    }
}
