namespace GarreLor.Shared.Profile;

/// <summary>
/// Who may see one profile field. The field model ships here so the storage path validates every
/// writer <i>before</i> a single reader exists. Readers, the edit surface, and the public
/// projection consume this contract unchanged.
/// </summary>
/// <remarks>
/// Persisted by name in <c>user_profile.field_visibility</c>, so declaration order is
/// serialization order — append only, never reorder. A value with no matching name is rejected by
/// the domain's naming check.
/// </remarks>
public enum ProfileFieldVisibility
{
    /// <summary>Only the owner sees the field.</summary>
    OnlyMe,

    /// <summary>Followers — and the owner — see the field.</summary>
    FollowersOnly,

    /// <summary>Anyone, including anonymous viewers, sees the field.</summary>
    Public,
}
