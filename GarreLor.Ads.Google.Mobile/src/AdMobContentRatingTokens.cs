using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Google.Mobile;

/// <summary>
/// The AdMob <c>maxAdContentRating</c> tokens for each <see cref="AdContentRating"/>.
/// </summary>
public static class AdMobContentRatingTokens
{
    /// <summary>
    /// The token strings are what the AdMob SDK matches on, so changing one changes which creatives
    /// may serve rather than just a label.
    /// </summary>
    public const string General = "G";
    public const string ParentalGuidance = "PG";
    public const string Teen = "T";
    public const string MatureAudience = "MA";

    /// <summary>
    /// Total over the enum on purpose: a new value must not silently map to nothing, so an unmapped rating throws.
    /// </summary>
    public static string For(AdContentRating rating) => rating switch
    {
        AdContentRating.G => General,
        AdContentRating.PG => ParentalGuidance,
        AdContentRating.T => Teen,
        AdContentRating.MA => MatureAudience,
        _ => throw new ArgumentOutOfRangeException(nameof(rating), rating, "Unmapped ad content rating.")
    };
}
