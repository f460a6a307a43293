namespace GarreLor.Domain.Entities.Social;

/// <summary>
/// BLG category-pick — status of a per-category slot.
///
/// Pending — slot has not been processed yet.
/// Posted — a draft was created for the slot.
/// Failed — no suitable candidate could be picked for the category.
/// Skipped — the slot was explicitly skipped.
/// </summary>
public enum CategoryPickSlotStatus
{
    /// <summary>
    /// Numbering starts at zero, so a slot row with no status set reads as Pending.
    /// </summary>
    Pending = 0,
    Posted = 1,
    Failed = 2,
    Skipped = 3,
}
