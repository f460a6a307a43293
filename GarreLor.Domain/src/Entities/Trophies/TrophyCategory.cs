namespace GarreLor.Domain.Entities.Trophies;

/// <summary>
/// Trophy category. Stored as <c>int</c>; NEVER reorder, only append.
/// </summary>
public enum TrophyCategory
{
    /// <summary>
    /// Special sits last; any new category goes after it.
    /// </summary>
    Reading = 0,
    Writing = 1,
    Serialized = 2,
    Community = 3,
    Milestones = 4,
    Voice = 5,
    Membership = 6,
    Special = 7,
}
