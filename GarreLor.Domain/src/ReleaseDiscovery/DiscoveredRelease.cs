using GarreLor.Domain.Entities;

namespace GarreLor.Domain.ReleaseDiscovery;

/// <summary>
/// A provider-agnostic candidate release produced by a discovery source,
/// keyed by <see cref="SourceRef"/>.
///
/// <para>
/// <see cref="StudioName"/> is a display label, not a lookup key.
/// </para>
/// </summary>
public record DiscoveredRelease(
    string SourceRef,
    WritingPromptSourceKind Kind,
    string Title,
    DateTime ReleaseDateUtc,
    string Region,
    double? Popularity,
    int? VoteCount,
    bool HasCollection,
    string? StudioName,
    IReadOnlyList<string>? Genres,
    int? SeasonNumber,
    int? EpisodeNumber,
    int? SeasonEpisodeCount,
    IReadOnlyList<string>? Keywords = null)
{
    /// <summary>Never null — empty when the source didn't supply keywords.</summary>
    public IReadOnlyList<string> KeywordsOrEmpty => Keywords ?? [];

    /// <summary>
    /// <see langword="true"/> for the final episode of a TV season.
    /// <see langword="false"/> when season structure is unknown.
    /// </summary>
    public bool IsSeasonFinale =>
        EpisodeNumber is { } episode &&
        SeasonEpisodeCount is { } total &&
        total > 0 &&
        episode == total;
}
