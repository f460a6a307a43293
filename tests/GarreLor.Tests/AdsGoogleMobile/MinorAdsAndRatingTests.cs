/*
 * Checks the mobile minor-ads policy against a fixed reference day. MinorAdsPolicy.Classify turns
 * an optional birth date into an age band. Decide turns that band, plus options, into request
 * tags, a content-rating ceiling and a suppression flag. The file also checks the AdMob rating
 * tokens and UnpricedRenderDiagnostic. That diagnostic keeps a running count per cohort key and
 * marks a record for logging only when the count is a power of ten.
 */
using GarreLor.Ads.Google.Mobile;

namespace GarreLor.Tests.AdsGoogleMobile;

public class MinorAdsAndRatingTests
{
    /// <summary>
    /// The reference day is fixed so the birthday boundaries stay deterministic: 2010-06-01 turns
    /// 13 on exactly this day, and 2007-06-01 turns 16.
    /// </summary>
    private static readonly DateOnly Today = new(2023, 6, 1);

    [Theory]
    [InlineData("2010-06-02", AdViewerAgeBand.Child)]                 // 12, one day short of 13
    [InlineData("2010-06-01", AdViewerAgeBand.UnderAgeOfConsent)]     // 13 today
    [InlineData("2007-06-02", AdViewerAgeBand.UnderAgeOfConsent)]     // 15
    [InlineData("2007-06-01", AdViewerAgeBand.AtOrOverAgeOfConsent)]  // 16 today
    [InlineData("2023-06-02", AdViewerAgeBand.Unknown)]               // future birth date
    [InlineData(null, AdViewerAgeBand.Unknown)]
    public void Classifies_the_viewer_by_age_thresholds(string? born, AdViewerAgeBand band)
        => Assert.Equal(band, MinorAdsPolicy.Classify(born is null ? null : DateOnly.Parse(born), Today));

    [Fact]
    public void Decides_tags_ceiling_and_suppression_per_band()
    {
        // Both opt-in switches are on. So the child and teen cases expect SuppressAds, and the
        // unknown case expects the under-age-of-consent tag with a PG ceiling instead of Unknown's
        // defaults.
        var options = new MinorAdsOptions { SuppressAdsForKnownMinors = true, TreatUnknownAgeAsUnderAgeOfConsent = true };

        var child = MinorAdsPolicy.Decide(new DateOnly(2015, 1, 1), Today, options);
        var teen = MinorAdsPolicy.Decide(new DateOnly(2009, 1, 1), Today, options);
        var adult = MinorAdsPolicy.Decide(new DateOnly(1990, 1, 1), Today, options);
        var unknown = MinorAdsPolicy.Decide(null, Today, options);
        // This call passes no options, to check that the default path still allows personalised
        // ads when the age is unknown.
        var unknownDefaults = MinorAdsPolicy.Decide(null, Today);

        Assert.Equal((true, false, AdContentRating.G, true), (child.TagForChildDirectedTreatment, child.TagForUnderAgeOfConsent, child.MaxAdContentRating, child.SuppressAds));
        Assert.Equal((false, true, AdContentRating.G, true), (teen.TagForChildDirectedTreatment, teen.TagForUnderAgeOfConsent, teen.MaxAdContentRating, teen.SuppressAds));
        Assert.Equal((false, false, AdContentRating.T, false), (adult.TagForChildDirectedTreatment, adult.TagForUnderAgeOfConsent, adult.MaxAdContentRating, adult.SuppressAds));
        Assert.True(adult.PersonalizedAdsAllowed);
        Assert.Equal((AdViewerAgeBand.Unknown, false, true, AdContentRating.PG, false), (unknown.Band, unknown.TagForChildDirectedTreatment, unknown.TagForUnderAgeOfConsent, unknown.MaxAdContentRating, unknown.SuppressAds));
        Assert.True(unknownDefaults.PersonalizedAdsAllowed);
    }

    [Theory]
    [InlineData(AdContentRating.G, "G")]
    [InlineData(AdContentRating.PG, "PG")]
    [InlineData(AdContentRating.T, "T")]
    [InlineData(AdContentRating.MA, "MA")]
    public void Maps_each_rating_to_its_AdMob_token(AdContentRating rating, string token)
        => Assert.Equal(token, AdMobContentRatingTokens.For(rating));

    [Fact]
    public void An_unmapped_rating_throws()
        => Assert.Throws<ArgumentOutOfRangeException>(() => AdMobContentRatingTokens.For((AdContentRating)99));

    [Fact]
    public void Unpriced_renders_are_counted_per_cohort_and_logged_at_powers_of_ten()
    {
        var diagnostic = new UnpricedRenderDiagnostic();
        // The same cohort is recorded 100 times, and each call returns the running count, so the
        // tallies should read 1 through 100.
        var tallies = Enumerable.Range(0, 100).Select(_ => diagnostic.Record("Android/Banner")).ToList();

        Assert.Equal(Enumerable.Range(1, 100).Select(i => (long)i), tallies.Select(t => t.Count));
        // Only counts 1, 10 and 100 carry ShouldLog, so a hundred unpriced renders produce three
        // log-worthy records, not a hundred.
        Assert.Equal([1L, 10L, 100L], tallies.Where(t => t.ShouldLog).Select(t => t.Count));
        Assert.Equal(new UnpricedRenderTally(1, true), diagnostic.Record("android/banner")); // keys are ordinal
        Assert.Throws<ArgumentException>(() => diagnostic.Record(" "));
    }

    /// <summary>
    /// 110 and 21 rule out a check on only a trailing zero or a leading one, and zero is not a
    /// power of ten, so it is never announced.
    /// </summary>
    [Theory]
    [InlineData(0, false)]
    [InlineData(1000000, true)]
    [InlineData(110, false)]
    [InlineData(21, false)]
    public void Announceable_counts_are_exactly_the_powers_of_ten(long count, bool announceable)
        => Assert.Equal(announceable, UnpricedRenderDiagnostic.IsAnnounceable(count));
}
