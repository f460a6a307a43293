namespace GarreLor.Shared.DTOs.Admin;

/// <summary>
/// Writes a new DisplayOrder for a batch of sibling categories by
/// rewriting their list indices (0, 1, 2, ...) in OrderedIds. Deliberately
/// not left-over per-row "change my number" numeric fields — see the
/// endpoint's regression-guard test in AdminCategoriesEndpointsTests for
/// the full motivation (a one-off drop-slot save once merged its numbers
/// into another row's, silently deleting a category).
/// </summary>
public class ReorderAdminCategoriesRequest
{
    /// <summary>
    /// Whose children these are: null for the top-level row, or a parent's
    /// Id to reorder those children.
    /// </summary>
    public int? ParentCategoryId { get; set; }

    /// <summary>
    /// Desired sibling order, top to bottom. Unlike StoriesController's
    /// bulk reorder (which validates the submitted set exactly matches
    /// every story actually assigned to the category), this endpoint
    /// validates every Id here exists and shares the target parent —
    /// "sibling set" already is the full unit of work here (top-level /
    /// one parent's children), so there isn't a broader "assigned set"
    /// to exactly-match against the way each category has its own bucket
    /// of stories.
    /// </summary>
    public List<int> OrderedIds { get; set; } = [];
}
