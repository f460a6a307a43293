namespace GarreLor.Ads.Google.Mobile;

/// <summary>
/// <see cref="IAdViewerAgeSource"/> for a context that knows no viewer identity. Always answers "unknown", which
/// resolves to the unknown-age posture.
/// </summary>
public sealed class UnknownAdViewerAgeSource : IAdViewerAgeSource
{
    /// <summary>
    /// A null birth date is what MinorAdsPolicy.Decide receives here, the same input as a throwing
    /// age source.
    /// </summary>
    public DateOnly? ViewerBirthDate => null;
}
