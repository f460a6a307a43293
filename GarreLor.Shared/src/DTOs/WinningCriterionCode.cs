namespace GarreLor.Shared.DTOs;

/// <summary>
/// How a contest's winner is decided: by an audience count, by the jury, or by both.
/// </summary>
public enum WinningCriterionCode
{
    MostLikes,
    MostViews,
    MostNewFollowers,
    MostChaptersRead,
    Jury,
    Hybrid,
}
