namespace GarreLor.Ads.Google.Mobile;

public enum AdViewerAgeBand
{
    /// <summary>
    /// First member and so the default value of the enum.
    /// </summary>
    Unknown,
    Child,
    UnderAgeOfConsent,
    AtOrOverAgeOfConsent
}

public enum AdContentRating
{
    /// <summary>
    /// Ordered from least to most mature content.
    /// </summary>
    G,
    PG,
    T,
    MA
}

public enum AdPaidEventOutcome
{
    Report,
    Duplicate,
    TooLate
}

/// <summary>
/// Supplies the current viewer's birth date. Null means the viewer has not declared one.
/// </summary>
public interface IAdViewerAgeSource
{
    DateOnly? ViewerBirthDate { get; }
}
