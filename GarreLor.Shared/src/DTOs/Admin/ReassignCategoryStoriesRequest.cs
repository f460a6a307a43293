namespace GarreLor.Shared.DTOs.Admin;

/// <summary>
/// Moves every story currently assigned to one category to another, in one
/// operation. Used before deleting a category (delete refuses while stories
/// are still assigned, pointing at this endpoint) to clear that guard without
/// stranding stories relying on the old FK's silent null-on-delete. Any
/// target category is valid — including ones marked non-assignable (e.g. a
/// section/folder like "Nikolaus-Special"), since this is an explicit
/// administrative re-home rather than a normal authoring pick.
/// </summary>
public class ReassignCategoryStoriesRequest
{
    /// <summary>
    /// Only the destination travels in the body. The source category is identified elsewhere in the
    /// call, and every one of its stories moves.
    /// </summary>
    public int TargetCategoryId { get; set; }
}

public class ReassignCategoryStoriesResponse
{
    /// <summary>
    /// How many stories were actually moved — 0 is a legal answer (the
    /// source category had nothing assigned), distinct from the not-found
    /// case which returns 404 instead.
    /// </summary>
    public int Moved { get; set; }
}
