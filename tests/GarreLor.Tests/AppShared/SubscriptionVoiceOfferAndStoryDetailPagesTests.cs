/*
 * Renders the subscription, voice offer and story detail pages through the router, with credits
 * and voice sharing enabled. The API is a local JSON responder whose canned answers each test
 * sets, and whose request log it checks. Each test registers the extra services its page needs
 * before rendering and then asserts on markup, requests or JS interop calls.
 */
using Bunit;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Iap;
using GarreLor.Shared.Configuration;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AppShared;

/// <summary>
/// The subscription, voice offer and story detail pages, rendered through the router with credits and voice
/// sharing on, GarreLor.App.Shared's own services and a local JSON API.
/// </summary>
public sealed class SubscriptionVoiceOfferAndStoryDetailPagesTests : IAsyncLifetime
{
    /// <summary>
    /// Both flags are turned on so that the credit and voice-sharing parts of these pages are
    /// rendered.
    /// </summary>
    private readonly AppPageHost _app = new(new StaticFeatureFlags(creditsEnabled: true, voiceSharingEnabled: true));

    public Task InitializeAsync() => Task.CompletedTask;

    public Task DisposeAsync() => _app.DisposeAsync().AsTask();

    [Fact]
    public void Subscription_lists_the_plans_and_a_non_members_subscribe_does_not_grant_membership()
    {
        // The store side is the app's fallback bridge and no checkout session is served: unpaid.
        _app._ctx.Services.AddSingleton<IIapPurchaseBridge, FallbackIapPurchaseBridge>();
        // Supplies the null IAP diagnostics that this path needs when the fallback purchase bridge
        // is used.
        _app._ctx.Services.AddSingleton<IIapDiagnostics>(NullIapDiagnostics.Instance);
        _app._answers["/api/subscriptionplans"] = """
            [{"planId":"monthly","name":"Premium Monthly","price":4.99,"interval":"month","description":"d","isPopular":false,"currency":"eur"},
             {"planId":"annual","name":"Premium Annual","price":49.99,"interval":"year","description":"d","isPopular":true,"currency":"eur"}]
            """;

        var cut = _app.RenderAt("/subscription");
        // The plan names must appear in the order the API listed them.
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Premium Monthly", "Premium Annual" },
            cut.FindAll(".subscription-page__plan-name").Select(h => h.TextContent)));
        cut.Find("[data-testid=subscription-subscribe-monthly]").Click();

        // With no checkout session served, subscribing must show the unavailable notice after
        // posting to checkout-session. It must show no membership status and stay on
        // /subscription.
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("[data-testid=subscription-unavailable]")));
        Assert.Contains("POST /api/subscription/checkout-session", _app._seen);
        Assert.Empty(cut.FindAll("[data-testid=subscription-status]"));
        Assert.EndsWith("/subscription", _app._ctx.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task Voice_offer_page_reused_for_another_offer_loads_that_offer()
    {
        // Supplies the delivery audio source and a payment policy that blocks marketplace
        // payments, since the voice offer page needs both services.
        _app._ctx.Services.AddScoped<IDeliveryAudioSource, ObjectUrlDeliveryAudio>();
        _app._ctx.Services.AddSingleton<IMarketplacePaymentPolicy, MarketplacePaymentBlockedPolicy>();
        // The two offers differ only in id and title, so the visible title shows which offer
        // loaded.
        foreach (var (id, title) in new[] { (1, "The Lantern"), (2, "The Harbour") })
        {
            _app._answers[$"/api/voice-offers/{id}"] = $$"""
                {"id":{{id}},"storyId":5,"briefStoryTitle":"{{title}}","briefChapterCount":1,"briefWordCount":900,"briefLanguage":"en","briefTone":"calm",
                 "authorContactName":"Mara","speakerId":2,"speakerDisplayName":"Sam","status":0,"currency":"EUR","commissionBps":1500,"messages":[],
                 "createdAtUtc":"2026-03-01T00:00:00Z","latestDelivery":{"id":{{id}},"version":1,"notes":"","createdAtUtc":"2026-03-02T00:00:00Z",
                 "tracks":[{"chapterId":11,"orderIndex":1,"audioUrl":"","durationSeconds":30}]} }
                """;
        }
        await _app.SignInAsync();

        var cut = _app.RenderAt("/voice-offers/1");
        cut.WaitForAssertion(() => Assert.Contains("The Lantern", cut.Markup));
        // Navigating to another offer reuses the page already rendered, which must load offer 2
        // and drop every trace of offer 1.
        _app._ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/voice-offers/2");

        cut.WaitForAssertion(() => Assert.Contains("The Harbour", cut.Markup));
        Assert.DoesNotContain("The Lantern", cut.Markup);
    }

    [Fact]
    public void Story_detail_starts_the_dwell_heartbeat_once_the_story_has_loaded()
    {
        // As over a network, the page first renders while the story is still loading.
        _app._ctx.Services.AddHttpClient<IGarreLorApiClient, GarreLorApiClient>().AddHttpMessageHandler(() => new Latency());
        _app._answers["/api/stories/by-slug/the-lantern"] = """
            {"id":7,"title":"The Lantern","slug":"the-lantern","authorName":"Mara Quill","authorId":3,"coverUrl":"","description":"A walk in the rain.",
             "category":"Fantasy","categoryId":2,"rating":4.5,"reviewCount":2,"chapterCount":1,"publishedDate":"2026-01-02T00:00:00Z","isComplete":true,
             "language":"en","authorSlug":"mara-quill","chapters":[{"id":11,"storyId":7,"title":"Embers","content":"The lantern flickered.","orderIndex":1,"wordCount":3}]}
            """;

        var cut = _app.RenderAt("/stories/the-lantern");

        // Single means the dwell heartbeat starts exactly once, after the story loads, and not
        // also during the loading render.
        cut.WaitForAssertion(() => Assert.Single(_app._ctx.JSInterop.Invocations["garrelorAnalytics.startDwellHeartbeat"]));
    }

    private sealed class Latency : DelegatingHandler
    {
        /// <summary>
        /// Waits 20 ms, honouring cancellation, before passing the request on to the rest of the
        /// pipeline.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            await Task.Delay(20, ct);
            return await base.SendAsync(request, ct);
        }
    }

    /// <summary>Like the app's own delivery audio source, releases a track's URL through an asynchronous call.</summary>
    private sealed class ObjectUrlDeliveryAudio : IDeliveryAudioSource
    {
        /// <summary>
        /// Builds a blob-style URL from the offer, delivery and chapter ids.
        /// </summary>
        public Task<string?> ResolveTrackUrlAsync(int offerId, int deliveryId, int chapterId, CancellationToken ct = default)
            => Task.FromResult<string?>($"blob:{offerId}/{deliveryId}/{chapterId}");

        /// <summary>
        /// Completes only after a 20 ms delay, so releasing a track finishes asynchronously.
        /// </summary>
        public async ValueTask ReleaseTrackAsync(int offerId, int deliveryId, int chapterId) => await Task.Delay(20);
    }
}
