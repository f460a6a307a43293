namespace GarreLor.App.Shared.Components;

/// <summary>
/// What kind of subject a deletion notice is speaking about, so the alt-text and
/// visible copy say the right noun.
/// </summary>
public enum DeletionNoticeSubject
{
    /// <summary>A story.</summary>
    Story,

    /// <summary>A profile/character.</summary>
    Profile,
}
