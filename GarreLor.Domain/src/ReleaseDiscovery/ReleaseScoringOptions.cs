namespace GarreLor.Domain.ReleaseDiscovery;

/// <summary>
/// Tunables for release scoring.
/// </summary>
public sealed class ReleaseScoringOptions
{
    /// <summary>Weight applied to the candidate's popularity.</summary>
    public double PopularityWeight { get; set; } = 3.0;

    /// <summary>Weight applied to the candidate's vote count.</summary>
    public double VoteCountWeight { get; set; } = 2.5;

    /// <summary>Bonus for a title that belongs to a collection.</summary>
    public double CollectionBonus { get; set; } = 10.0;

    /// <summary>Bonus when the candidate's studio is one of
    /// <see cref="MajorStudios"/>.</summary>
    public double MajorStudioBonus { get; set; } = 5.0;

    /// <summary>Bonus for the final episode of a TV season.</summary>
    public double SeasonFinaleBonus { get; set; } = 12.0;

    /// <summary>
    /// Minimum score total for a candidate to be promoted.
    /// </summary>
    public double PromotionThreshold { get; set; } = 231.0 + (0.5 * 2.5 * 32.55);

    /// <summary>Studio names treated as "major" for
    /// <see cref="MajorStudioBonus"/>.</summary>
    public IList<string> MajorStudios { get; set; } =
        ["Disney", "Pixar", "Marvel Studios", "Lucasfilm", "DreamWorks",
         "Nintendo", "Riot Games", "PlayStation", "PlayStation Studios", "Bethesda Game Studios", "Valve"];
}
