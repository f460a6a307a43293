/*
 * Pins the pure domain rules with fixed inputs and expected outputs. Covered: age-rating
 * normalization, deletion grace, claim and tag regexes, channel-flag parsing, category affinity
 * roll-up, home-rail ordering, money rounding, chapter release and campaign link ownership. None
 * of the calls share state.
 */
using GarreLor.Domain.Campaigns;
using GarreLor.Domain.Deletion;
using GarreLor.Domain.Entities.Support;
using GarreLor.Domain.Finance;
using GarreLor.Domain.Personalization;
using GarreLor.Domain.Stories;
using GarreLor.Domain.Validation;

namespace GarreLor.Tests.Domain;

public class DomainRulesTests
{
    /// <summary>
    /// Ratings round up to the next allowed degree, so 7 becomes 12 and 13 becomes 16. Values below
    /// zero clamp to 0 and values above 18 clamp to 18.
    /// </summary>
    [Theory]
    [InlineData(-3, 0)]
    [InlineData(7, 12)]
    [InlineData(13, 16)]
    [InlineData(40, 18)]
    public void Age_rating_normalizes_up_to_an_allowed_degree(int minAge, int expected) =>
        Assert.Equal(expected, StoryAgeRating.NormalizeUp(minAge));

    [Fact]
    public void Age_rating_is_capped_by_the_category_and_hides_unrated_stories()
    {
        // These rows, including 18 against 14 counting as allowed, fix the current comparison. A
        // null rating hides a story from anonymous readers, and 7 is not a valid degree.
        Assert.True(StoryAgeRating.IsAllowedInCategory(12, 12));
        Assert.False(StoryAgeRating.IsAllowedInCategory(16, 12));
        Assert.True(StoryAgeRating.IsAllowedInCategory(18, 14));
        Assert.True(StoryAgeRating.IsHiddenFromAnonymousReaders(null));
        Assert.False(StoryAgeRating.IsHiddenFromAnonymousReaders(12));
        Assert.False(StoryAgeRating.IsValid((int?)7));
    }

    [Fact]
    public void Deletion_grace_is_longer_once_work_is_published()
    {
        var requested = new DateTime(2025, 3, 1, 10, 0, 0, DateTimeKind.Utc);
        // Without published work the effective time is 30 days after the request; with published
        // work it is 90 days. A deletion counts as due once now equals the effective time.
        Assert.Equal(new DateTime(2025, 3, 31, 10, 0, 0, DateTimeKind.Utc), DeletionGrace.ComputeEffectiveAtUtc(requested, false));
        Assert.Equal(new DateTime(2025, 5, 30, 10, 0, 0, DateTimeKind.Utc), DeletionGrace.ComputeEffectiveAtUtc(requested, true));
        Assert.True(DeletionGrace.IsDue(requested, requested));
    }

    /// <summary>
    /// A percentage, an amount with a currency and a quoted testimonial all count as claims. A bare
    /// chapter count does not.
    /// </summary>
    [Theory]
    [InlineData("Revenue grew 40% last year", true)]
    [InlineData("It costs EUR 3,5 Mio.", true)]
    [InlineData("\"We love it\", said Anna", true)]
    [InlineData("Chapter 3 of 12", false)]
    public void Financial_claims_are_detected(string text, bool expected) =>
        Assert.Equal(expected, RegexPatterns.FinancialClaims().IsMatch(text));

    [Theory]
    [InlineData("<p>ok</p>", false)]
    [InlineData("< SCRIPT src=x>", true)]
    [InlineData("<iframe>", true)]
    public void Active_html_tags_are_detected(string html, bool expected) =>
        Assert.Equal(expected, RegexPatterns.RawHtmlTags().IsMatch(html));

    /// <summary>
    /// Tokens may be split by '|' or ',' and names match regardless of case. Empty and unknown
    /// tokens are skipped, and a purely numeric string is taken as the raw flag value.
    /// </summary>
    [Theory]
    [InlineData(null, HiddenChannelGroups.None)]
    [InlineData("Web|noPurchase", HiddenChannelGroups.Web | HiddenChannelGroups.NoPurchase)]
    [InlineData("GooglePlay, Bogus,,AmazonIap", HiddenChannelGroups.GooglePlay | HiddenChannelGroups.AmazonIap)]
    [InlineData("3", (HiddenChannelGroups)3)]
    public void Hidden_channel_groups_parse_names_and_numbers_skipping_unknown_tokens(string? raw, HiddenChannelGroups expected) =>
        Assert.Equal(expected, HiddenChannelGroupsParser.Parse(raw));

    [Fact]
    public void Affinity_rolls_up_to_parents_at_the_parent_factor_and_survives_cycles()
    {
        // Each parent receives half of its child's rolled value. Category 2 gets 1.0 + 0.5 × 1.0 =
        // 1.5, and category 1 gets 0.5 × 1.5 = 0.75. The 8↔9 cycle must still terminate while both
        // gain weight.
        var parents = new Dictionary<int, int?> { [3] = 2, [2] = 1, [1] = null, [8] = 9, [9] = 8 };
        var rolled = CategoryHierarchy.RollUp(new Dictionary<int, double> { [3] = 1.0, [2] = 1.0, [8] = 1.0 }, parents);

        Assert.Equal(1.0, rolled[3]);
        Assert.Equal(1.5, rolled[2]);
        Assert.Equal(0.75, rolled[1]);
        Assert.True(rolled[8] > 1.0 && rolled[9] > 0.5);
    }

    [Fact]
    public void Rails_are_diversified_by_parent_and_lookalikes_follow_the_cadence()
    {
        RailDescriptor Rail(string key, int? parent, double score) =>
            new(HomeRailKind.Category, key, key, parent, score, 1.0);

        // After a, the next pick is c, a different parent, even though b scores higher. A
        // lookalike is inserted after every two rails. The leftover lookalike is appended at the
        // end even though the cadence count is not reached again.
        var ordered = RailRanker.Order(
            [Rail("a", 5, 0.7), Rail("b", 5, 0.6), Rail("c", 6, 0.5)],
            [Rail("look1", null, 0), Rail("look2", null, 0)],
            lookalikeCadence: 2);

        Assert.Equal(["a", "c", "look1", "b", "look2"], ordered.Select(r => r.Key));
    }

    [Fact]
    public void Money_allocates_with_bankers_rounding_and_converts_only_with_a_positive_rate()
    {
        // 50% of 1001 is 500.5, which rounds to the even 500. A percentage above 100 throws. A
        // zero exchange rate yields 0 rather than an error.
        Assert.Equal(500, FinanceMoney.Allocate(1001, 50m));
        Assert.Throws<ArgumentOutOfRangeException>(() => FinanceMoney.Allocate(1, 101m));
        Assert.Equal(1234, FinanceMoney.ToEurCents(1234, "eur", null));
        Assert.Equal(900, FinanceMoney.ToEurCents(1000, "USD", 0.9m));
        Assert.Equal(0, FinanceMoney.ToEurCents(1000, "USD", 0m));
    }

    [Fact]
    public void A_serialized_chapter_is_released_only_once_its_publish_date_is_reached()
    {
        Assert.False(ChapterVisibility.IsReleased(storyIsSerialized: true, DateTime.UtcNow.AddDays(7)));
        Assert.True(ChapterVisibility.IsReleased(storyIsSerialized: true, DateTime.UtcNow.AddDays(-1)));
    }

    /// <summary>
    /// Only absolute http(s) URLs on any host whose path lies under /api/campaigns count, and the
    /// path is matched case-insensitively.
    /// </summary>
    [Theory]
    [InlineData("https://any.host/API/Campaigns/Unsubscribe/x", true)]
    [InlineData("/api/campaigns/track/click/1", false)]
    [InlineData("ftp://h/api/campaigns/track/open/1", false)]
    [InlineData("https://h/stories", false)]
    public void Only_absolute_web_links_to_tracking_paths_count_as_own(string url, bool own) =>
        Assert.Equal(own, CampaignTrackingPaths.IsOwn(url));
}
