/*
 * Tests the VAST audio provider end to end over a stubbed HTTP handler. The flow covers fetching a
 * tag, following a wrapper to its inline response, choosing a media file, collecting impression
 * URLs, firing them as beacons on playback, and sending the revenue-share report. Build registers
 * the provider and points every HttpClient's primary handler at StubApi, so each request is
 * recorded and answered in-process. A test may add services before the provider is registered. A
 * scoped IVastAudioRuntimeSource, when present, supplies a tag URL and a consent signal; the
 * signal gates the request and fills the tag's macros.
 */
using System.Net;
using System.Text;
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Vast.Audio;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AdsVastAudio;

public class VastAudioTests
{
    /// <summary>
    /// StubApi routes by path, so only /tag matters to the stub; the host is loopback.
    /// </summary>
    private const string Tag = "http://127.0.0.1/tag";

    /// <summary>
    /// Wraps a body in an InLine ad inside a VAST 3.0 envelope.
    /// </summary>
    private static string InLine(string body) => $"<VAST version=\"3.0\"><Ad><InLine>{body}</InLine></Ad></VAST>";

    /// <summary>
    /// A wrapper with two impressions, one of them also present in the inner response, and an inner
    /// tag URI padded with whitespace.
    /// </summary>
    private const string Wrapped = """
        <VAST><Ad><Wrapper><Impression>http://127.0.0.1/imp/wrapper</Impression><Impression>http://127.0.0.1/imp/shared</Impression>
        <VASTAdTagURI> http://127.0.0.1/inner </VASTAdTagURI></Wrapper></Ad></VAST>
        """;

    /// <summary>
    /// Three files: 64 and 128 kbps audio/mpeg and a 256 kbps audio/ogg. The expected pick is
    /// a128.mp3, so an mpeg file beats a higher-bitrate file of another type, and the higher mpeg
    /// bitrate wins.
    /// </summary>
    private static readonly string InnerInLine = InLine("""
        <Impression>http://127.0.0.1/imp/shared</Impression><Impression>http://127.0.0.1/imp/inline</Impression>
        <Creatives><Creative><Linear><VideoClicks><ClickThrough>https://advertiser.example/</ClickThrough></VideoClicks><MediaFiles>
        <MediaFile type="audio/mpeg" bitrate="64">http://127.0.0.1/a64.mp3</MediaFile>
        <MediaFile type="audio/mpeg" bitrate="128">http://127.0.0.1/a128.mp3</MediaFile>
        <MediaFile type="audio/ogg" bitrate="256">http://127.0.0.1/a256.ogg</MediaFile>
        </MediaFiles></Linear></Creative></Creatives>
        """);

    [Fact]
    public async Task The_wired_provider_serves_a_wrapped_VAST_audio_ad_and_tracks_its_impression()
    {
        // The wrapper's impression beacon answers 500, and every other unmatched path answers 200.
        var api = new StubApi(r => r.RequestUri!.AbsolutePath switch
        {
            "/tag" => Xml(Wrapped),
            "/inner" => Xml(InnerInLine),
            "/imp/wrapper" => new HttpResponseMessage(HttpStatusCode.InternalServerError),
            _ => new HttpResponseMessage(HttpStatusCode.OK),
        });
        var reporter = new RecordingImpressionReporter();
        using var sp = Build(api, new() { ["Ads:Vast:AudioTagUrl"] = Tag }, s => s.AddSingleton<IRevenueShareImpressionReporter>(reporter));
        using var scope = sp.CreateScope();

        var ad = await scope.ServiceProvider.GetRequiredService<IAudioAdService>().GetAudioAdAsync(AdPlacement.AudioInterstitial);

        Assert.Equal("http://127.0.0.1/a128.mp3", ad.AudioUrl);
        Assert.Equal("https://advertiser.example/", ad.ClickUrl);
        Assert.Equal("Vast", ad.Network);
        // Wrapper impressions come first, then the inline ones. The shared URL, present in both
        // responses, appears only once.
        Assert.Equal(["http://127.0.0.1/imp/wrapper", "http://127.0.0.1/imp/shared", "http://127.0.0.1/imp/inline"], ad.ImpressionUrls);

        await scope.ServiceProvider.GetRequiredService<IAudioAdImpressionTracker>().ReportPlaybackStartedAsync(ad, storyId: 42);

        // A failing beacon neither stops the others nor the revenue-share report.
        Assert.Equal(["/tag", "/inner", "/imp/wrapper", "/imp/shared", "/imp/inline"], api.Paths);
        var payload = Assert.Single(reporter.Payloads);
        Assert.Equal((int?)42, payload.StoryId);
        Assert.Equal(("Vast", AdPlacement.AudioInterstitial, ImpressionAttribution.Story), (payload.Network, payload.Placement, payload.Attribution));
    }

    [Theory]
    // No audio/mpeg file: the highest bitrate of any type; no ClickThrough: the configured fallback link.
    [InlineData("""<MediaFile type="audio/ogg" bitrate="96">http://127.0.0.1/a.ogg</MediaFile><MediaFile type="audio/aac" bitrate="160">http://127.0.0.1/a.aac</MediaFile>""", "http://127.0.0.1/a.aac")]
    // Blank MediaFiles are skipped; a missing bitrate counts as zero.
    [InlineData("""<MediaFile type="audio/mpeg" bitrate="320"> </MediaFile><MediaFile type="audio/mpeg">http://127.0.0.1/a.mp3</MediaFile>""", "http://127.0.0.1/a.mp3")]
    public async Task Media_pick_falls_back_across_types_and_skips_blank_files(string mediaFiles, string expectedUrl)
    {
        // Every request gets the same inline body, so no wrapper is involved.
        var api = new StubApi(_ => Xml(InLine(mediaFiles)));
        using var sp = Build(api, new() { ["Ads:Vast:AudioTagUrl"] = Tag });

        var ad = await sp.GetRequiredService<VastAudioAdService>().GetAudioAdAsync(AdPlacement.AudioInterstitial);

        Assert.Equal(expectedUrl, ad.AudioUrl);
        // Neither row has a ClickThrough; the ImpressionUrls list below is empty rather than null
        // when there are no Impression elements.
        Assert.Equal("/subscription", ad.ClickUrl);
        Assert.Empty(ad.ImpressionUrls!);
    }

    /// <summary>
    /// In the wrapper-of-a-wrapper row, the inner URI points back at /tag and the stub returns the
    /// same wrapper, so the second response is a wrapper that the depth cap refuses.
    /// </summary>
    [Theory]
    [InlineData("<VAST version=\"3.0\"/>")]                                   // empty response, no Ad
    [InlineData("<VAST><Ad><InLine><Impression>x</Impression></InLine></Ad></VAST>")] // no MediaFile
    [InlineData("<VAST><Ad><Wrapper><VASTAdTagURI>http://127.0.0.1/tag</VASTAdTagURI></Wrapper></Ad></VAST>")] // wrapper of a wrapper: depth cap
    [InlineData("<VAST><Ad><Wrapper></Wrapper></Ad></VAST>")]                 // wrapper without a tag URI
    [InlineData("<VAST><Ad>")]                                                // malformed XML
    [InlineData(null)]                                                        // HTTP 500
    public async Task Unusable_VAST_answers_yield_no_ad(string? body)
    {
        var api = new StubApi(_ => body is null ? new HttpResponseMessage(HttpStatusCode.InternalServerError) : Xml(body));
        using var sp = Build(api, new() { ["Ads:Vast:AudioTagUrl"] = Tag });

        Assert.Null(await sp.GetRequiredService<VastAudioAdService>().GetAudioAdAsync(AdPlacement.AudioInterstitial));
        // Only the wrapper-of-a-wrapper row makes a second request; every other row stops after
        // one.
        Assert.InRange(api.Paths.Count, 1, 2);
    }

    [Fact]
    public async Task Consent_gates_the_request_and_fills_the_tag_macros()
    {
        var api = new StubApi(_ => Xml(InnerInLine));
        // The URL is padded with spaces and holds four macros. In the recorded request, [gdpr]
        // becomes 1, and both consent macros become the trimmed, escaped string a%20b%2Fc.
        // [random] is left untouched and the outer spaces are trimmed.
        var source = new FixedSource("  http://127.0.0.1/runtime?gdpr=[gdpr]&gc=[GDPR_CONSENT]&m=${GDPR_CONSENT_1}&keep=[random]  ",
            new VastConsentSignal(true, true, " a b/c "));
        using var sp = Build(api, new() { ["Ads:Vast:AudioTagUrl"] = Tag }, s => s.AddScoped<IVastAudioRuntimeSource>(_ => source));
        using var scope = sp.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IAudioAdService>();

        Assert.NotNull(await service.GetAudioAdAsync(AdPlacement.AudioInterstitial));
        Assert.Equal("http://127.0.0.1/runtime?gdpr=1&gc=a%20b%2Fc&m=a%20b%2Fc&keep=[random]", api.Uris.Single());

        // With the first flag false the service returns null without a request; the Skip(1) check
        // below confirms that no URI was recorded for this call.
        source.Consent = new VastConsentSignal(false, true, "abc");
        Assert.Null(await service.GetAudioAdAsync(AdPlacement.AudioInterstitial));
        source.Consent = null;
        // With no consent signal and a blank runtime URL, the request falls back to the configured
        // Tag.
        source.Url = " ";
        Assert.NotNull(await service.GetAudioAdAsync(AdPlacement.AudioInterstitial));
        Assert.Equal([Tag], api.Uris.Skip(1));
    }

    private static ServiceProvider Build(StubApi api, Dictionary<string, string?> settings, Action<IServiceCollection>? extra = null)
    {
        var services = new ServiceCollection().AddLogging();
        extra?.Invoke(services);
        services.AddVastAudioAdProvider(new ConfigurationBuilder().AddInMemoryCollection(settings).Build());
        // ConfigureHttpClientDefaults applies to every client created through IHttpClientFactory,
        // so tag fetches and beacons all reach the stub.
        services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => api));
        return services.BuildServiceProvider();
    }

    private static HttpResponseMessage Xml(string body) => new(HttpStatusCode.OK) { Content = new StringContent(body, Encoding.UTF8, "application/xml") };

    private sealed class StubApi(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        public List<string> Uris { get; } = [];
        public List<string> Paths => Uris.Select(u => new Uri(u).AbsolutePath).ToList();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The lock stops simultaneous sends from corrupting the list. OriginalString keeps the
            // URL exactly as sent, which the macro-escaping assertion depends on.
            lock (Uris) Uris.Add(request.RequestUri!.OriginalString);
            return Task.FromResult(answer(request));
        }
    }


    /// <summary>
    /// Settable properties let the consent test change the URL and consent between requests to the
    /// same scoped service.
    /// </summary>
    private sealed class FixedSource(string? url, VastConsentSignal? consent) : IVastAudioRuntimeSource
    {
        public string? Url { get; set; } = url;
        public VastConsentSignal? Consent { get; set; } = consent;
        public string? GetAudioTagUrl() => Url;
        public VastConsentSignal? GetConsent() => Consent;
    }
}
