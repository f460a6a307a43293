namespace GarreLor.Domain.Entities;

/// <summary>
/// One slot of the author's favorite-authors shelf on their public profile.
/// Pick 3 IN ORDER. The keys are another author or one of their pseudonyms;
/// Position 0..2, at most one row per (AuthorId, Position).
/// </summary>
public class ProfileFavoriteAuthor : BaseEntity
{
    /// <summary>
    /// Profile owner whose shelf this slot belongs to.
    /// </summary>
    public int AuthorId { get; set; }
    public Author Author { get; set; } = null!;
    /// <summary>
    /// Favorite given as a real author; used when the favorite is not a pseudonym.
    /// </summary>
    public int? FavoriteAuthorId { get; set; }
    public Author? FavoriteAuthorRef { get; set; }
    /// <summary>
    /// Favorite given as a pseudonym; used in place of FavoriteAuthorId.
    /// </summary>
    public int? FavoritePseudonymId { get; set; }
    public Pseudonym? FavoritePseudonym { get; set; }
    /// <summary>
    /// Slot 0..2; with AuthorId at most one row per slot, so reordering has to move rows without
    /// colliding.
    /// </summary>
    public int Position { get; set; }
}
