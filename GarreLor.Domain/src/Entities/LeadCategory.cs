namespace GarreLor.Domain.Entities;

/// <summary>
/// A recruiting-lead category (bot / orphan / happy). Two bot leads per calendar
/// week are pinned one-per-bot-category by the weekly email job; every other lead
/// lands in the general slot.
/// </summary>
public class LeadCategory : BaseEntity
{
    /// <summary>
    /// Category label used to pick the weekly bot slots versus the general slot.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Test/e2e-seeded row. Hidden from the public weekly-email render
    /// pool but still counted in the category admin table.
    /// </summary>
    public bool IsE2eTest { get; set; }

    /// <summary>Manual sort order for the admin render counts table.</summary>
    public int DisplayOrder { get; set; }
}
