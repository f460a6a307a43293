namespace GarreLor.Domain.Personalization;

/// <summary>
/// Kind of shelf a Home rail represents.
/// </summary>
public enum HomeRailKind
{
    Category = 0,
    /// <summary>
    /// Only Category has an explicit value; the rest take the next number by position, so inserting
    /// a member shifts every later value.
    /// </summary>
    TrendingScoped,
    TopRatedScoped,
    NewReleases,
    MostRead,
    ReadersAlsoEnjoyed,
    AuthorFollow,
    LengthMatched,
    DemographicLookalike,
    MusicCohort,
    HobbyCohort,
    ProfessionCohort,
}

/// <summary>
/// Word-count buckets used by LengthMatched rails.
/// </summary>
public enum LengthBucket
{
    /// <summary>
    /// Medium and Long are numbered by position (1 and 2).
    /// </summary>
    Short = 0,
    Medium,
    Long,
}
