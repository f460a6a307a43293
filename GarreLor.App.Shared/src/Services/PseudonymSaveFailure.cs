namespace GarreLor.App.Shared.Services;

/// <summary>
/// None is the zero value, so a default instance reports no failure.
/// </summary>
public enum PseudonymSaveFailure
{
    None,
    Unauthorized,
    InvalidSlug,
    SlugTaken,
    NameRejected,
    LegalNameRequired,
    LimitReached,
    Transport,
    Other,
}
