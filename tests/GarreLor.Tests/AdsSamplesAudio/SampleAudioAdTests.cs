/*
 * Tests the sample audio provider and its impression tracker. The registered IAudioAdService
 * serves an AudioAd built from the Ads:Samples:Audio section. Reporting its playback sends one
 * ImpressionPayload to the IRevenueShareImpressionReporter singleton that the test registers.
 * RecordingImpressionReporter collects those payloads so the tests can assert there is a single
 * report. The tracker tests build SampleAudioImpressionTracker directly to check story attribution
 * by placement, and to check that unknown placements, failing reporters and a missing reporter do
 * not throw.
 */
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Samples.Audio;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace GarreLor.Tests.AdsSamplesAudio;

public class SampleAudioAdTests
{

    /// <summary>
    /// The raw network payload expected in every report from this provider; the mobile and web
    /// samples use a different surface value or none.
    /// </summary>
    private const string Raw = "{\"sample\":true,\"surface\":\"audio\"}";

    private static ServiceProvider Provider(Dictionary<string, string?> settings, IRevenueShareImpressionReporter reporter)
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        var services = new ServiceCollection().AddLogging();
        // Registered before AddSampleAudioAdProvider, so the tracker resolves this recording
        // instance.
        services.AddSingleton(reporter);
        services.AddSampleAudioAdProvider(config);
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task AddSampleAudioAdProvider_serves_the_configured_audio_ad_and_reports_its_playback()
    {
        var reporter = new RecordingImpressionReporter();
        using var sp = Provider(new()
        {
            ["Ads:Samples:Audio:AudioAdUrl"] = "https://127.0.0.1/ad.mp3",
            ["Ads:Samples:Audio:ClickUrl"] = "/go/premium",
        }, reporter);
        using var scope = sp.CreateScope();

        var service = scope.ServiceProvider.GetRequiredService<IAudioAdService>();
        var ad = await service.GetAudioAdAsync(AdPlacement.AudioInterstitial);
        // The served ad is handed back to the tracker, which takes the network stamp and placement
        // from it; 42 becomes the payload's StoryId.
        await scope.ServiceProvider.GetRequiredService<IAudioAdImpressionTracker>().ReportPlaybackStartedAsync(ad, 42);

        Assert.Same(scope.ServiceProvider.GetRequiredService<SampleAudioAdService>(), service);
        Assert.Same(scope.ServiceProvider.GetRequiredService<SampleAudioImpressionTracker>(),
            scope.ServiceProvider.GetRequiredService<IAudioAdImpressionTracker>());
        Assert.Equal("Samples.Audio", service.ProviderName);
        Assert.Equal(new AudioAd(AdPlacement.AudioInterstitial, "https://127.0.0.1/ad.mp3", null, "/go/premium",
            "Sample between-chapter audio advertisement", null, "Sample"), ad);
        // The ad's network stamp is what the app's dynamic tracker routes back to this tracker by.
        Assert.Equal(SampleAudioImpressionTracker.NetworkName, ad.Network);
        Assert.Equal(new ImpressionPayload(42, "Sample", AdPlacement.AudioInterstitial, Raw, HasStoryContext: true),
            Assert.Single(reporter.Payloads));
    }

    [Fact]
    public async Task Unbound_section_leaves_the_bundled_defaults_in_force()
    {
        // The key lacks the Audio segment, so nothing under Ads:Samples:Audio binds and the
        // defaults asserted below must remain.
        using var sp = Provider(new() { ["Ads:Samples:AudioAdUrl"] = "https://127.0.0.1/elsewhere.mp3" }, new RecordingImpressionReporter());
        using var scope = sp.CreateScope();

        var ad = await scope.ServiceProvider.GetRequiredService<IAudioAdService>().GetAudioAdAsync(AdPlacement.StoryDetail);

        Assert.Equal("/_content/GarreLor.Ads.Samples.Audio/sample-ad.mp3", ad.AudioUrl);
        Assert.Equal("/subscription", ad.ClickUrl);
    }

    /// <summary>
    /// Row two shows that a story placement keeps HasStoryContext true even when id 0 becomes a
    /// null StoryId. Row three shows that HomeTop with id 7 still yields a null StoryId.
    /// </summary>
    [Theory]
    [InlineData(AdPlacement.AudioInterstitial, 7, 7, true)]      // story placement with a story: the author's share
    [InlineData(AdPlacement.AudioInterstitial, 0, null, true)]   // story placement that lost its story id
    [InlineData(AdPlacement.HomeTop, 7, null, false)]            // platform inventory never carries the story
    public async Task ReportAsync_attributes_by_placement_and_story(AdPlacement placement, int storyId, int? expectedStory, bool storyContext)
    {
        var reporter = new RecordingImpressionReporter();
        var tracker = new SampleAudioImpressionTracker(NullLogger<SampleAudioImpressionTracker>.Instance, reporter);

        await tracker.ReportAsync(storyId, placement);

        Assert.Equal(new ImpressionPayload(expectedStory, "Sample", placement, Raw, HasStoryContext: storyContext),
            Assert.Single(reporter.Payloads));
    }

    [Fact]
    public async Task ReportAsync_skips_unknown_placements_and_swallows_reporter_failures()
    {
        var reporter = new RecordingImpressionReporter();
        await new SampleAudioImpressionTracker(NullLogger<SampleAudioImpressionTracker>.Instance, reporter)
            .ReportAsync(7, (AdPlacement)999);
        Assert.Empty(reporter.Payloads);

        // These two calls have no assertions. The test passes only if neither a throwing reporter
        // nor the constructor without a reporter lets an exception escape.
        await new SampleAudioImpressionTracker(NullLogger<SampleAudioImpressionTracker>.Instance, new RecordingImpressionReporter(fail: true))
            .ReportAsync(7, AdPlacement.AudioInterstitial);
        await new SampleAudioImpressionTracker(NullLogger<SampleAudioImpressionTracker>.Instance)
            .ReportAsync(7, AdPlacement.AudioInterstitial);
    }
}
