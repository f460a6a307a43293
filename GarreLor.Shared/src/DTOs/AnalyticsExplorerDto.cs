namespace GarreLor.Shared.DTOs;

// Analytics Explorer DTOs. These back the explorer's demographics breakdowns
// (who reads / who rates / who follows, cut by gender + age band) for a story or
// chapter. Every dimensional figure here is COUNT-based — never a raw event list —
// so exposing it to the UI project is safe.
//
// Reader demographics carry a small-cell suppression figure: SuppressedReaders counts
// how many readers were folded into a masked bucket so consumers can surface
// "X readers (suppressed for privacy)".

/// <summary>
/// One demographics bucket — a single label (gender / age band …) and its
/// distinct-reader count. Gender and age breakdowns are both this shape.
/// </summary>
public sealed record AnalyticsDemographicBucketDto(
    // The normalised demographic value ("Male", "Female", "18-24", …).
    string Label,
    // Distinct readers in this bucket.
    int Readers);

/// <summary>
/// Reader demographics for one story or chapter's Analytics Explorer: a reader bucket
/// per demographic dimension.
/// </summary>
public sealed record AnalyticsReaderDemographicsDto(
    // False when demographics are not available: Gender/AgeBands are empty. The
    // endpoint returns this empty DTO so the Explorer keeps a well-formed shape.
    bool Enabled,
    // Readers by gender.
    IReadOnlyList<AnalyticsDemographicBucketDto> Gender,
    // Readers by age band.
    IReadOnlyList<AnalyticsDemographicBucketDto> AgeBands,
    // How many readers have a known demographic profile.
    int KnownReaders,
    // How many readers were folded into a masked bucket — small-cell suppression.
    // Surfaced so the UI can show a generic privacy note rather than silently
    // hiding rows.
    int SuppressedReaders)
{
    /// <summary>The "this tier has demographics disabled" empty shape.</summary>
    public static AnalyticsReaderDemographicsDto Disabled { get; } =
        new(Enabled: false,
            Gender: Array.Empty<AnalyticsDemographicBucketDto>(),
            AgeBands: Array.Empty<AnalyticsDemographicBucketDto>(),
            KnownReaders: 0,
            SuppressedReaders: 0);
}

/// <summary>
/// One rating-demographic bucket: how many RATERS share a gender / age band, and their
/// AVERAGE rating value.
/// </summary>
public sealed record AnalyticsRatingBucketDto(
    // The normalised demographic value ("Male" / "Female" / "18-24" / …) — the same
    // vocabularies the reader/follow demographic buckets use.
    string Label,
    // DISTINCT raters in this bucket.
    int Raters,
    // Mean rating value across this bucket's raters.
    double AvgValue);

/// <summary>
/// Rating demographics for one chapter's Analytics Explorer: the average rating cut by
/// RATER gender and by RATER age band.
/// </summary>
public sealed record AnalyticsRatingDemographicsDto(
    // False when demographics are not available: ByGender/ByAge are empty — same
    // empty-shape contract as AnalyticsReaderDemographicsDto /
    // AnalyticsFollowDemographicsDto.
    bool Enabled,
    // The average rating by rater gender.
    IReadOnlyList<AnalyticsRatingBucketDto> ByGender,
    // The average rating by rater age band.
    IReadOnlyList<AnalyticsRatingBucketDto> ByAge)
{
    /// <summary>
    /// Shared single instance, so every disabled response is the same object; this is safe to reuse
    /// only because the record is immutable and Array.Empty returns a read-only, zero-length array.
    /// Enabled is false and both lists are empty rather than null, so consumers can iterate
    /// ByGender and ByAge without a null check.
    /// </summary>
    public static AnalyticsRatingDemographicsDto Disabled { get; } =
        new(Enabled: false,
            ByGender: Array.Empty<AnalyticsRatingBucketDto>(),
            ByAge: Array.Empty<AnalyticsRatingBucketDto>());
}

/// <summary>
/// Follower demographics for one STORY's Analytics Explorer — the audience who FOLLOW
/// the story rather than who READ the chapter. Same bucket shape as the reader
/// demographics (gender / age cut) but over a different cohort.
/// </summary>
public sealed record AnalyticsFollowDemographicsDto(
    // False when demographics are not available: ByGender/ByAge are empty — same
    // empty-shape contract as AnalyticsReaderDemographicsDto.
    bool Enabled,
    // Followers by gender.
    IReadOnlyList<AnalyticsDemographicBucketDto> ByGender,
    // Followers by age band.
    IReadOnlyList<AnalyticsDemographicBucketDto> ByAge,
    // How many followers have a known demographic profile.
    int KnownFollowers)
{
    /// <summary>
    /// Same empty-shape contract as the other Disabled instances: Enabled false, both lists empty
    /// (never null) and KnownFollowers 0. Unlike the reader shape there is no suppressed count
    /// here, so a disabled follower DTO carries no privacy note.
    /// </summary>
    public static AnalyticsFollowDemographicsDto Disabled { get; } =
        new(Enabled: false,
            ByGender: Array.Empty<AnalyticsDemographicBucketDto>(),
            ByAge: Array.Empty<AnalyticsDemographicBucketDto>(),
            KnownFollowers: 0);
}

/// <summary>
/// Headline engagement counts for one story or chapter's explorer time window:
/// reads, distinct sessions, total recorded dwell time, chapter finishes, and the
/// implied words/minute a reader is clearing.
/// </summary>
public sealed record AnalyticsExplorerMetricsDto(
    // Reads in the window.
    long Reads,
    // Distinct reading sessions in the window.
    int UniqueSessions,
    // Milliseconds of reading time recorded in the window.
    long DwellMs,
    // Chapter finishes in the window.
    int Finishes,
    // Words/min a reader is clearing over the window.
    double WordsPerMinute);
