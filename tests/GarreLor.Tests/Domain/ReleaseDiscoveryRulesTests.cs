/*
 * Checks how release genres map to category paths, how category paths are validated, and how a
 * discovered release is scored from popularity, votes and bonuses.
 */
using GarreLor.Domain.Entities;
using GarreLor.Domain.ReleaseDiscovery;

namespace GarreLor.Tests.Domain;

public class ReleaseDiscoveryRulesTests
{
    /// <summary>
    /// Each genres string is split on '|'. With several genres, the best-ranked match wins, so
    /// "Fantasy|Thriller" gives fantasy. Unmatched or blank input gives null.
    /// </summary>
    [Theory]
    [InlineData("Science Fiction & Fantasy", "sci-fi")]
    [InlineData("Crime", "mystery/crime")]
    [InlineData("Fantasy|Thriller", "fantasy")]
    [InlineData("Reality", null)]
    [InlineData(" ", null)]
    public void Genres_map_to_the_best_ranked_category_path(string genres, string? expectedPath) =>
        Assert.Equal(expectedPath, ReleaseCategoryMapper.Resolve(genres.Split('|'), keywords: null)?.Path);

    [Theory]
    [InlineData("a//b")]
    [InlineData("a/b/c/d/e")]
    public void Category_paths_must_have_one_to_four_non_empty_segments(string path) =>
        Assert.Throws<ArgumentException>(() => ReleaseCategoryMatch.FromPath(path));

    [Fact]
    public void Score_adds_weights_and_bonuses_and_never_goes_negative()
    {
        var options = new ReleaseScoringOptions();
        var finale = new DiscoveredRelease("tv:1", WritingPromptSourceKind.CuratedReleaseBuild, "T",
            DateTime.UtcNow, "US", Popularity: 10, VoteCount: 4, HasCollection: true, StudioName: "Walt Disney Pictures",
            Genres: null, SeasonNumber: 1, EpisodeNumber: 8, SeasonEpisodeCount: 8);
        // With default options the score is 10 × 3.0 + 4 × 2.5 plus bonuses of 10, 5 and 12, which
        // totals 67. Options are mutable, and a large negative weight clamps the score to 0.
        Assert.Equal(10 * 3.0 + 4 * 2.5 + 10.0 + 5.0 + 12.0, ReleaseScorer.Score(finale, options));

        options.PopularityWeight = -100;
        Assert.Equal(0, ReleaseScorer.Score(finale, options));
    }
}
