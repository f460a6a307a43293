/*
 * Checks the pure helpers behind the reader, category and author pages, one rule per test, each
 * with data rows. The helpers cover slug leaves, disambiguation of category names, ad and robots
 * decisions, meta-description cutting, author-name order and length chips.
 */
using GarreLor.App.Shared.Helpers;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Ads;
using GarreLor.Shared.Authors;

namespace GarreLor.Tests.AppShared;

/// <summary>Rules the reader, category and author pages rest on.</summary>
public sealed class ReaderAndPublicPageRulesTests
{
    /// <summary>
    /// The leaf is the last non-empty segment: "fantasy/urban/" still gives "urban", and a slug
    /// with no slash is its own leaf.
    /// </summary>
    [Theory]
    [InlineData("fantasy/urban", "urban")]
    [InlineData("fantasy", "fantasy")]
    [InlineData("fantasy/urban/", "urban")]
    public void Category_url_segments_use_the_slug_leaf(string slug, string leaf) =>
        Assert.Equal(leaf, CategorySlugPath.Leaf(slug));

    /// <summary>
    /// Each pair is a category name and its parent's name, and only the name counts when deciding
    /// whether a name is shared.
    /// </summary>
    [Fact]
    public void Same_named_categories_are_told_apart_by_parent_then_grandparent()
    {
        var pairs = new (string, string?)[] { ("Romance", "Fantasy"), ("Romance", "Sci-Fi"), ("Horror", null) };
        // "Horror" occurs once, so it needs no ancestor and gets null.
        Assert.Null(CategorySeoText.ResolveDisambiguatingAncestorName("Horror", null, null, pairs));
        // "Romance" occurs twice with different parents, so its parent "Fantasy" is enough to tell
        // the two apart.
        Assert.Equal("Fantasy", CategorySeoText.ResolveDisambiguatingAncestorName("Romance", "Fantasy", "Fiction", pairs));

        var twice = new (string, string?)[] { ("Short", "Romance"), ("Short", "Romance") };
        // Both "Short" entries have the parent "Romance", so the parent cannot tell them apart and
        // the grandparent "Fiction" is returned.
        Assert.Equal("Fiction", CategorySeoText.ResolveDisambiguatingAncestorName("Short", "Romance", "Fiction", twice));
    }

    /// <summary>
    /// Rows: ads on and not imported serves; ads off never serves; an import that is not monetized
    /// does not serve; a monetized entry serves even when flagged public domain.
    /// </summary>
    [Theory]
    [InlineData(true, null, false, false, true)]
    [InlineData(false, null, false, true, false)]
    [InlineData(true, "wattpad", false, false, false)]
    [InlineData(true, null, true, true, true)]
    public void Story_ads_skip_replicated_content_unless_it_is_monetized(bool adsEnabled, string? import, bool publicDomain, bool monetized, bool serve) =>
        Assert.Equal(serve, AdEligibility.ShouldServeStoryAds(adsEnabled, import, publicDomain, monetized));

    /// <summary>
    /// The third argument is held at false in every row. Age gating or thinness gives
    /// "noindex,follow". An import is excluded unless it is marked indexable, and thinness excludes
    /// even an indexable import.
    /// </summary>
    [Theory]
    [InlineData(false, null, false, false, null)]
    [InlineData(true, null, false, false, "noindex,follow")]
    [InlineData(false, "wattpad", false, false, "noindex,follow")]
    [InlineData(false, "wattpad", true, false, null)]
    [InlineData(false, null, true, true, "noindex,follow")]
    public void Story_pages_leave_the_index_when_gated_thin_or_replicated(bool ageGated, string? import, bool importedIndexable, bool thin, string? directive) =>
        Assert.Equal(directive, AdEligibility.ComposeStoryRobotsDirective(ageGated, import, false, importedIndexable, thin));

    /// <summary>
    /// Rows: 5 stories with none imported are indexed. Zero stories are excluded. 5 of 5 imported
    /// are excluded unless imports are indexable. A thin page is excluded even then.
    /// </summary>
    [Theory]
    [InlineData(5, 0, false, false, null)]
    [InlineData(0, 0, true, false, "noindex,follow")]
    [InlineData(5, 5, false, false, "noindex,follow")]
    [InlineData(5, 5, true, false, null)]
    [InlineData(5, 1, true, true, "noindex,follow")]
    public void Category_pages_leave_the_index_when_empty_thin_or_all_imported(int count, int imported, bool importedIndexable, bool thin, string? directive) =>
        Assert.Equal(directive, AdEligibility.CategoryRobotsDirectiveForLanguage(count, imported, importedIndexable, thin));

    /// <summary>
    /// Text under the limit stays whole. With max 20, "First clause, second clause runs on" is cut
    /// back to the comma, giving "First clause". A 28-letter word with no break under 10 leaves an
    /// empty string.
    /// </summary>
    [Theory]
    [InlineData("Short bio.", 159, "Short bio.")]
    [InlineData("First clause, second clause runs on", 20, "First clause")]
    [InlineData("Onewordwithoutanybreaksatall", 10, "")]
    public void Meta_descriptions_cut_at_a_complete_clause(string text, int max, string expected) =>
        Assert.Equal(expected, SeoTextTruncation.ToCompleteClause(text, max));

    /// <summary>
    /// Last order writes "Last, First"; with the first name null, the display name "M. Quill" is
    /// used as it stands.
    /// </summary>
    [Theory]
    [InlineData(AuthorNameOrder.Last, "Mara", "Quill", "Quill, Mara")]
    [InlineData(AuthorNameOrder.First, "Mara", "Quill", "Mara Quill")]
    [InlineData(AuthorNameOrder.Last, null, "Quill", "M. Quill")]
    public void Author_names_follow_the_chosen_order(AuthorNameOrder order, string? first, string? last, string expected) =>
        Assert.Equal(expected, AuthorNameFormatter.Display("M. Quill", first, last, order));

    /// <summary>
    /// Reading minutes round up: WordsPerMinute words give 1 and one word more gives 2. Only ready
    /// tracks count, so 90 of the 690 seconds. 90 seconds of audio round up to 2 listen minutes.
    /// </summary>
    [Fact]
    public void Story_length_chips_round_reading_up_and_count_only_ready_audio()
    {
        Assert.Equal(0, StoryLengthStats.EstimatedReadMinutes(0));
        Assert.Equal(1, StoryLengthStats.EstimatedReadMinutes(StoryLengthStats.WordsPerMinute));
        Assert.Equal(2, StoryLengthStats.EstimatedReadMinutes(StoryLengthStats.WordsPerMinute + 1));
        Assert.Equal(90d, StoryLengthStats.TotalReadyAudioSeconds(new StoryLengthStats.TrackInfo[] { new(true, 90), new(false, 600) }));
        Assert.Equal(2, StoryLengthStats.EstimatedListenMinutes(90));
    }
}
