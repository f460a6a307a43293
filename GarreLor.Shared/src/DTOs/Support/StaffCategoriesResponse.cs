using GarreLor.Domain.Entities.Support;

namespace GarreLor.Shared.DTOs.Support;

/// <summary>
/// Grouped helpdesk categories by required audience band. We keep three
/// separate lists (rather than a flat list with a <c>Band</c> discriminator)
/// because the staff landing page renders them as three distinct
/// "Developer / Management / Moderation help categories" sections.
/// Server-side grouping hides the shape contract from the client.
/// </summary>
public sealed record StaffCategoriesResponse(
    IReadOnlyList<HelpCategoryDto> Developer,
    IReadOnlyList<HelpCategoryDto> Management,
    IReadOnlyList<HelpCategoryDto> Moderation);
