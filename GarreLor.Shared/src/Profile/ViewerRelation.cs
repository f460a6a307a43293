namespace GarreLor.Shared.Profile;

/// <summary>
/// The viewer's relation to the profile. Advisory only: the storage path composes
/// <c>(owner, ViewerRelation, visibility)</c> into one SQL predicate and returns no row for a
/// masked field, so a consumer acting on this value without that predicate leaks the row rather
/// than hiding it.
/// </summary>
public enum ViewerRelation
{
    /// <summary>
    /// Anonymous is the default value, so an unset relation is the narrowest one.
    /// </summary>
    Anonymous,
    Follower,
    Owner,
}
