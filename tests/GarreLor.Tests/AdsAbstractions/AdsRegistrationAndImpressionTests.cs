/*
 * Checks the ads core registration and the impression path end to end: configuration binding and
 * the default audience, the resolver that decides how an impression is attributed, and the
 * revenue-share reporter. The reporter tests build a container through BuildReporter, where both
 * named HTTP clients end in one StubApi that answers by path and records every request, and a
 * ManualClock that alone decides when a minted install token has expired. The token test depends
 * on its call order, since each report and each clock or status change moves the token state on.
 */
using System.Net;
using System.Text;
using GarreLor.Ads.Abstractions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace GarreLor.Tests.AdsAbstractions;

public class AdsRegistrationAndImpressionTests
{
    [Fact]
    public void AddGarreLorAdsCore_binds_the_Ads_section_and_shows_ads_by_default()
    {
        // Ads:Enabled is false here, yet the audience still says to show ads, so the test pins
        // that ShouldShowAds does not follow this switch.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Ads:Enabled"] = "false",
            ["Ads:Web:Display"] = "Google",
        }).Build();
        using var sp = new ServiceCollection().AddGarreLorAdsCore(config).BuildServiceProvider();

        var options = sp.GetRequiredService<IOptions<AdsOptions>>().Value;
        Assert.False(options.Enabled);
        Assert.Equal("Google", options.Web.Display);
        // Ads:Web:Audio is absent from the configuration, so "Samples" is the value the bound
        // options keep by default.
        Assert.Equal("Samples", options.Web.Audio);
        using var scope = sp.CreateScope();
        Assert.True(scope.ServiceProvider.GetRequiredService<IAdAudience>().ShouldShowAds);
    }

    /// <summary>
    /// StoryDetail with story 42 keeps the id as Story; the left reader sidebar with id 0 resolves
    /// to no id and MissingStoryAttribution; HomeTop drops even a valid id and counts as
    /// PlatformInventory.
    /// </summary>
    [Theory]
    [InlineData(AdPlacement.StoryDetail, 42, 42, ImpressionAttribution.Story)]
    [InlineData(AdPlacement.ReaderSidebarLeft, 0, null, ImpressionAttribution.MissingStoryAttribution)]
    [InlineData(AdPlacement.HomeTop, 42, null, ImpressionAttribution.PlatformInventory)]
    public void Resolver_attributes_impressions_by_placement_and_story(
        AdPlacement placement, int storyId, int? expectedStoryId, ImpressionAttribution expected)
    {
        Assert.True(ImpressionAttributionResolver.TryResolve(NullLogger.Instance, "Test", placement, storyId, out var resolved, out var hasStoryContext));

        Assert.Equal(expectedStoryId, resolved);
        // The payload computes Attribution from the resolved id and the story-context flag, so the
        // resolver's two outputs together choose it.
        Assert.Equal(expected, new ImpressionPayload(resolved, "Test", placement, HasStoryContext: hasStoryContext).Attribution);
    }

    /// <summary>
    /// 999 is no declared placement, so TryResolve returns false and the impression is dropped.
    /// </summary>
    [Fact]
    public void Resolver_drops_an_unknown_placement() =>
        Assert.False(ImpressionAttributionResolver.TryResolve(NullLogger.Instance, "Test", (AdPlacement)999, 42, out _, out _));

    [Fact]
    public async Task Impressions_carry_the_minted_install_token_until_it_expires_or_is_refused()
    {
        var clock = new ManualClock();
        var mints = 0;
        var impressionStatus = HttpStatusCode.OK;
        // Mint requests get tok-1, tok-2 and so on, each with an expiry five minutes past the
        // clock's current time; every other request gets whatever impressionStatus holds at that
        // moment.
        var api = new StubApi(request => request.RequestUri!.AbsolutePath == InstallBeaconTokenWire.MintRelativeUrl
            ? Json($"{{\"token\":\"tok-{++mints}\",\"expiresAt\":\"{clock.Now.AddMinutes(5):O}\"}}")
            : new HttpResponseMessage(impressionStatus));
        using var sp = BuildReporter(api, clock);
        var reporter = sp.GetRequiredService<IRevenueShareImpressionReporter>();
        var payload = new ImpressionPayload(42, "Test", AdPlacement.StoryDetail, HasStoryContext: true);

        await reporter.ReportAsync(payload);
        await reporter.ReportAsync(payload);
        // Six minutes passes the five-minute expiry of tok-1, so the next report must mint tok-2.
        clock.Now += TimeSpan.FromMinutes(6);
        // The refused send with tok-2 makes the next report mint tok-3; only four impressions are
        // expected, so the 401 is not retried within the same report.
        impressionStatus = HttpStatusCode.Unauthorized;
        await reporter.ReportAsync(payload);
        impressionStatus = HttpStatusCode.OK;
        await reporter.ReportAsync(payload);

        // Mint calls are recorded too, so only the impression posts are picked out.
        var impressions = api.Requests.Where(r => r.Path == "/api/revenueshare/impressions").ToList();
        Assert.Equal(["tok-1", "tok-1", "tok-2", "tok-3"], impressions.Select(r => r.InstallToken));
        Assert.All(impressions, r => Assert.Equal(HttpMethod.Post, r.Method));
        // The body carries the placement and attribution as enum names and the story id as a
        // number, under camel-case keys.
        Assert.Contains("\"placement\":\"StoryDetail\"", impressions[0].Body);
        Assert.Contains("\"storyId\":42", impressions[0].Body);
        Assert.Contains("\"attribution\":\"Story\"", impressions[0].Body);
    }

    [Fact]
    public async Task Reporting_survives_a_failed_mint_and_a_failed_send()
    {
        // The mint answers 500 and every impression send throws, so both failures hit one report.
        var api = new StubApi(request => request.RequestUri!.AbsolutePath == InstallBeaconTokenWire.MintRelativeUrl
            ? new HttpResponseMessage(HttpStatusCode.InternalServerError)
            : throw new HttpRequestException("connection refused"));
        using var sp = BuildReporter(api, new ManualClock());

        // Awaited with no Assert.Throws: the report must complete despite both failures.
        await sp.GetRequiredService<IRevenueShareImpressionReporter>()
            .ReportAsync(new ImpressionPayload(null, "Test", AdPlacement.HomeTop));

        // Exactly one impression reached the stub, with no token header, since the failed mint
        // left nothing to attach.
        var impression = Assert.Single(api.Requests, r => r.Path == "/api/revenueshare/impressions");
        Assert.Null(impression.InstallToken);
    }

    /// <summary>Wired as the app head wires it: the ads registrations plus the two named clients.</summary>
    private static ServiceProvider BuildReporter(StubApi api, TimeProvider clock)
    {
        // The clock is registered as the TimeProvider that the reporter and token code resolve.
        var services = new ServiceCollection().AddLogging().AddSingleton(clock);
        services.AddGarreLorAdsImpressionReporter(new ConfigurationBuilder().Build());
        services.AddGarreLorAdsInstallBeaconToken();
        // Impression sends pass through InstallBeaconTokenHandler, which the test expects to add
        // the token header; the base address is never contacted because StubApi replaces the
        // network handler.
        services.AddHttpClient("GarreLor.Ads.RevenueShareImpressions", c => c.BaseAddress = new Uri("http://127.0.0.1:5999"))
            .AddHttpMessageHandler<InstallBeaconTokenHandler>()
            .ConfigurePrimaryHttpMessageHandler(() => api);
        // The token client has no InstallBeaconTokenHandler, so minting is not itself intercepted;
        // it shares the same StubApi, so mint requests land in the same record.
        services.AddHttpClient("GarreLor.Ads.InstallBeaconToken", c => c.BaseAddress = new Uri("http://127.0.0.1:5999"))
            .ConfigurePrimaryHttpMessageHandler(() => api);
        return services.BuildServiceProvider();
    }

    private static HttpResponseMessage Json(string json) =>
        new(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") };

    private sealed record Recorded(HttpMethod Method, string Path, string? InstallToken, string Body);

    /// <summary>Answers in place of the API and records what reached it.</summary>
    private sealed class StubApi(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        public List<Recorded> Requests { get; } = [];

        /// <summary>
        /// Reads the token header (Single fails the test if it is repeated) and the body before
        /// answering, so each Recorded shows what was sent; the lock keeps concurrent sends from
        /// corrupting the list.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            var token = request.Headers.TryGetValues(InstallBeaconTokenWire.HeaderName, out var values) ? values.Single() : null;
            var body = request.Content is null ? "" : await request.Content.ReadAsStringAsync(ct);
            lock (Requests) Requests.Add(new(request.Method, request.RequestUri!.AbsolutePath, token, body));
            return answer(request);
        }
    }

    /// <summary>
    /// Time moves only when a test sets Now; the fixed start keeps token expiries predictable.
    /// </summary>
    private sealed class ManualClock : TimeProvider
    {
        public DateTimeOffset Now { get; set; } = new(2025, 1, 1, 0, 0, 0, TimeSpan.Zero);
        public override DateTimeOffset GetUtcNow() => Now;
    }
}
