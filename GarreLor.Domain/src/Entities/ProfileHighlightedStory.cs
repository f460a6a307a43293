namespace GarreLor.Domain.Entities;

/// <summary>
/// One slot of the author's highlighted-works shelf on their public profile.
/// Position 0..4, at most one row per (AuthorId, Position) - the same shelf
/// shape as ProfileFavoriteAuthor.
/// </summary>
public class ProfileHighlightedStory : BaseEntity
{
    /// <summary>
    /// Profile owner whose shelf this slot belongs to.
    /// </summary>
    public int AuthorId { get; set; }
    public Author Author { get; set; } = null!;
    /// <summary>
    /// Story shown in this slot.
    /// </summary>
    public int StoryId { get; set; }
    public Story Story { get; set; } = null!;
    /// <summary>
    /// Slot 0..4; with AuthorId at most one row per slot, so a swap cannot write both rows to the
    /// same slot at once.
    /// </summary>
    public int Position { get; set; }
}
