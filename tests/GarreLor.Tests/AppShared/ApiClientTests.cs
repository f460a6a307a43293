/*
 * Runs the real GarreLorApiClient through the same DI wiring the app head uses, with a recording
 * handler in place of the network. The tests check routes, verbs, bodies, status-to-result mapping
 * and retry behaviour. Build registers the typed client with the standard resilience handler and
 * the unsafe-method retry gate. It also registers the named mutation and upload clients on the
 * same handler, so requests land in one list whichever client a method uses. Retry delay is zero,
 * so the failing-status tests do not wait between attempts.
 */
using System.Net;
using System.Text;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http.Resilience;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace GarreLor.Tests.AppShared;

/// <summary>
/// The GarreLor API client as the app head joins it (typed client, standard resilience handler
/// with the unsafe-method retry gate, named mutation/upload clients), against a local handler.
/// </summary>
public sealed class ApiClientTests
{
    /// <summary>
    /// One recorded request. Body is null when the request carried no content.
    /// </summary>
    private sealed record Seen(string Method, string PathAndQuery, string? Body);

    private sealed class StubApi(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        public readonly List<Seen> Requests = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // The body is read inside the handler so tests can compare the exact JSON that was
            // sent.
            var body = request.Content is null ? null : await request.Content.ReadAsStringAsync(ct);
            // The lock keeps concurrent sends from corrupting the list, because List<T> is not
            // thread-safe.
            lock (Requests) Requests.Add(new Seen(request.Method.Method, request.RequestUri!.PathAndQuery, body));
            return answer(request);
        }
    }

    private static HttpResponseMessage Json(HttpStatusCode status, string json) =>
        new(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };

    private static (IGarreLorApiClient Api, StubApi Stub) Build(Func<HttpRequestMessage, HttpResponseMessage> answer)
    {
        var stub = new StubApi(answer);
        var services = new ServiceCollection();
        services.AddSingleton<ILoggerFactory>(NullLoggerFactory.Instance);
        services.AddSingleton(typeof(ILogger<>), typeof(NullLogger<>));
        var baseUri = new Uri("http://127.0.0.1:5999/");
        var api = services.AddHttpClient<IGarreLorApiClient, GarreLorApiClient>(c => c.BaseAddress = baseUri)
            .ConfigurePrimaryHttpMessageHandler(() => stub);
        // Zero delay removes the backoff waits. UnsafeHttpMethodRetry.Apply then gates retries of
        // unsafe verbs, which the last test measures.
        api.AddStandardResilienceHandler().Configure((opts, sp) =>
        {
            opts.Retry.Delay = TimeSpan.Zero;
            UnsafeHttpMethodRetry.Apply(opts.Retry, "garrelor-api (test)", NullLogger.Instance);
        });
        // The named clients get the same base address and the same recording handler, but this
        // loop gives them no resilience handler.
        foreach (var name in new[] { GarreLorApiClient.MutationClientName, GarreLorApiClient.UploadClientName })
            services.AddHttpClient(name, c => c.BaseAddress = baseUri).ConfigurePrimaryHttpMessageHandler(() => stub);
        return (services.BuildServiceProvider().GetRequiredService<IGarreLorApiClient>(), stub);
    }

    [Fact]
    public async Task Calls_go_to_their_route_with_their_verb_and_body()
    {
        // Only the tickets route gets a paged body with total 7. Every other call sees an empty
        // JSON object.
        var (api, stub) = Build(r => r.RequestUri!.AbsolutePath.StartsWith("/api/moderation/tickets")
            ? Json(HttpStatusCode.OK, """{"items":[],"total":7}""")
            : Json(HttpStatusCode.OK, "{}"));

        Assert.True(await api.PublishContestAsync(5, sendPushNotification: true));
        var page = await api.GetModeratorTicketsAsync("open", null, skip: 50, take: 25);
        Assert.True(await api.DeleteCostSubscriptionAsync(3));

        // Total comes from the response, while Skip and Take are absent from the response and echo
        // the request arguments 50 and 25.
        Assert.Equal((7, 50, 25), (page.Total, page.Skip, page.Take));
        // The order of calls is checked too. The query puts skip and take before status, and the
        // null second filter adds nothing to it.
        Assert.Collection(stub.Requests,
            r => Assert.Equal(("POST", "/api/admin/contests/5/publish", """{"sendPushNotification":true}"""), (r.Method, r.PathAndQuery, r.Body)),
            r => Assert.Equal(("GET", "/api/moderation/tickets?skip=50&take=25&status=open"), (r.Method, r.PathAndQuery)),
            r => Assert.Equal(("DELETE", "/api/admin/finance/subscriptions/3"), (r.Method, r.PathAndQuery)));
    }

    /// <summary>
    /// Only a 409 carrying the code shared_with_another_version gets its own result. Other conflict
    /// codes and a 404 collapse to Failed, and 202 maps to Enqueued.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.Accepted, "{}", AdminRegenerateAudioResult.Enqueued)]
    [InlineData(HttpStatusCode.Conflict, """{"error":"shared_with_another_version"}""", AdminRegenerateAudioResult.SharedWithAnotherVersion)]
    [InlineData(HttpStatusCode.Conflict, """{"error":"other"}""", AdminRegenerateAudioResult.Failed)]
    [InlineData(HttpStatusCode.NotFound, "", AdminRegenerateAudioResult.Failed)]
    public async Task Error_codes_map_to_typed_results(HttpStatusCode status, string body, AdminRegenerateAudioResult expected)
    {
        var (api, _) = Build(_ => Json(status, body));
        Assert.Equal(expected, await api.AdminRegenerateAudioAsync(9));
    }

    [Fact]
    public async Task Not_found_reads_as_none_and_a_failure_as_load_failed()
    {
        // Paths ending in /7 answer 404 and all others answer 500. A 404 progress read yields
        // null, a 404 article reads NotStaged, a 500 article reads LoadFailed, and a failed story
        // list comes back empty without throwing.
        var (api, _) = Build(r => Json(r.RequestUri!.AbsolutePath.EndsWith("/7") ? HttpStatusCode.NotFound : HttpStatusCode.InternalServerError, ""));
        Assert.Null(await api.GetMyReadingProgressAsync(7));
        Assert.Equal(BlgArticleDetailOutcome.NotStaged, (await api.GetBlgArticleAsync(7)).Outcome);
        Assert.Equal(BlgArticleDetailOutcome.LoadFailed, (await api.GetBlgArticleAsync(8)).Outcome);
        Assert.Empty(await api.GetStoriesAsync());
    }

    [Fact]
    public async Task A_read_is_retried_but_an_unsafe_write_only_when_it_opts_in()
    {
        // Every call gets 503, a status the resilience handler retries, so each retry shows up as
        // an extra recorded request.
        var (api, stub) = Build(_ => Json(HttpStatusCode.ServiceUnavailable, ""));

        await api.GetStoriesAsync();
        var gets = stub.Requests.Count;
        stub.Requests.Clear();
        await api.PublishContestAsync(1, false);                         // plain POST through the typed client
        var plainPosts = stub.Requests.Count;
        stub.Requests.Clear();
        Assert.Null(await api.RedeemCreditIapAsync("amazon", "pack_1", "receipt"));   // POST opted in: idempotent redeem
        var optedInPosts = stub.Requests.Count;

        // Exact attempt counts are left to the resilience defaults. The test only needs more than
        // one GET, exactly one plain POST, and more than one opted-in POST.
        Assert.True(gets > 1);
        Assert.Equal(1, plainPosts);
        Assert.True(optedInPosts > 1);
    }
}
