namespace GarreLor.Domain.Entities;

/// <summary>
/// A reader follows a pseudonym (their name of the moment). Mirrors <see cref="AuthorFollow"/>
/// for the pseudonym layer: real-author follows are the account-level graph, pseudonym follows
/// are public surface under one of the author's chosen names. They feed the same per-author
/// follower counter (<see cref="Author.NumFollowers"/>) since a pseudonym is just a public
/// surface of <see cref="Pseudonym.AuthorId"/> — a pseudonym with zero specific followers still
/// benefits from its owner's overall follower popularity.
/// </summary>
public class PseudonymFollow : BaseEntity
{
    /// <summary>
    /// User who follows; with FollowedPseudonymId a follow should exist once per pair.
    /// </summary>
    public string FollowerUserId { get; set; } = string.Empty;
    /// <summary>
    /// Followed pseudonym; counts toward the owning author's follower total.
    /// </summary>
    public int FollowedPseudonymId { get; set; }
    public Pseudonym FollowedPseudonym { get; set; } = null!;
    /// <summary>
    /// Soft-seed marker: a follow written by the one-time primary-name
    /// seed (the pre-primary author-level follow promoted to your primary pseudonym) is
    /// seeded, not deliberate, and does not set the displayed-under-a-name flag.
    /// </summary>
    public bool IsSeeded { get; set; } = false;
}
