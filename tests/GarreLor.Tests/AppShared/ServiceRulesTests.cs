/*
 * Holds unit tests for several App.Shared services, each using small hand-written fakes: review
 * prompting, the pending progress queue, the cold-cache primer, culture switching, waiting on the
 * IAP store, transient-failure classification and ad handling between chapters in the audio
 * player. Time-dependent services get a settable TimeProvider. The tests that need the whole app
 * build an AppPageHost.
 */
using Bunit;
using System.Text.Json;
using GarreLor.App.Shared.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;

namespace GarreLor.Tests.AppShared;

/// <summary>
/// Drives ReviewPromptCoordinator through positive events and session starts, and counts how often
/// it actually requests a review.
/// </summary>
public sealed class ReviewPromptCoordinatorTests
{
    private sealed class Clock(DateTimeOffset now) : TimeProvider
    {
        public DateTimeOffset Now { get; set; } = now;
        public override DateTimeOffset GetUtcNow() => Now;
    }

    /// <summary>
    /// Counts RequestReviewAsync calls, which are the only signal that a prompt fired; IsEnabled
    /// serves as the kill switch.
    /// </summary>
    private sealed class FakeReview : IStoreReviewService
    {
        public bool IsEnabled { get; set; } = true;
        public bool CanOpenStoreReviewPage => true;
        public int Requests;
        public Task PrimeAsync(CancellationToken ct = default) => Task.CompletedTask;
        public Task<StoreReviewOutcome> RequestReviewAsync(CancellationToken ct = default)
        {
            Requests++;
            return Task.FromResult(StoreReviewOutcome.Launched);
        }
        public Task<bool> OpenStoreReviewPageAsync(CancellationToken ct = default) => Task.FromResult(true);
    }

    /// <summary>
    /// Reports a fixed version string, which the coordinator records per prompt, as the "1.0" in
    /// CompletedForVersion shows.
    /// </summary>
    private sealed class FakeVersion(string version) : IAppVersionService
    {
        public AppVersionInfo Get() => new(version, "1", "test", "test", "net", "linux", null, []);
    }

    private static readonly DateTimeOffset T0 = new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Returns the fakes together with the coordinator, so a test can move the clock, preset state
    /// and read the request count.
    /// </summary>
    private static (ReviewPromptCoordinator, FakeReview, InMemoryReviewPromptState, Clock) Make(string version = "1.0")
    {
        var review = new FakeReview();
        var state = new InMemoryReviewPromptState();
        var clock = new Clock(T0);
        return (new ReviewPromptCoordinator(review, state, new FakeVersion(version), clock, NullLogger<ReviewPromptCoordinator>.Instance), review, state, clock);
    }

    /// <summary>
    /// The first event, at T0, records first launch and counts 1. At four days, the second event
    /// counts 2, still below three. The third event prompts and marks "1.0" done. The fourth, on
    /// the same version, does not prompt again.
    /// </summary>
    [Fact]
    public async Task Prompts_once_per_version_after_three_events_and_three_days()
    {
        var (sut, review, state, clock) = Make();
        await sut.SignalPositiveEventAsync(ReviewTrigger.FinishedReading);   // stamps first launch
        clock.Now = T0.AddDays(4);
        await sut.SignalPositiveEventAsync(ReviewTrigger.FinishedReading);
        Assert.Equal(0, review.Requests);                                    // 2 events: below threshold
        await sut.SignalPositiveEventAsync(ReviewTrigger.PublishedStory);
        Assert.Equal(1, review.Requests);
        Assert.Equal("1.0", state.CompletedForVersion);
        await sut.SignalPositiveEventAsync(ReviewTrigger.PublishedStory);
        Assert.Equal(1, review.Requests);                                    // same build: never again
    }

    /// <summary>
    /// Every row starts past the event threshold with five events, so only the gate named in the
    /// row can hold the prompt back.
    /// </summary>
    [Theory]
    [InlineData(false, 4, null)]    // kill switch off
    [InlineData(true, 1, null)]     // install too new
    [InlineData(true, 4, 30)]       // an earlier build prompted 30 days ago: within the 120-day cooldown
    public async Task Gates_hold_the_prompt_back(bool enabled, int installAgeDays, int? lastPromptDaysAgo)
    {
        var (sut, review, state, clock) = Make("2.0");
        review.IsEnabled = enabled;
        state.FirstLaunchUtc = T0;
        state.PositiveEventCount = 5;
        clock.Now = T0.AddDays(installAgeDays);
        if (lastPromptDaysAgo is int d) { state.LastPromptUtc = clock.Now.AddDays(-d); state.LastPromptVersion = "1.0"; }
        await sut.SignalPositiveEventAsync(ReviewTrigger.HighRatingOrFavourite);
        Assert.Equal(0, review.Requests);
    }

    /// <summary>
    /// Four clean sessions, then an error resets the run; four more sessions make 4, still short of
    /// five. The fifth consecutive session fires the prompt.
    /// </summary>
    [Fact]
    public async Task Frequent_use_fires_after_five_clean_opens_and_an_error_resets_the_run()
    {
        var (sut, review, state, clock) = Make();
        state.FirstLaunchUtc = T0;
        clock.Now = T0.AddDays(10);
        for (var i = 0; i < 4; i++) await sut.NoteSessionStartAsync();
        sut.NoteError();
        for (var i = 0; i < 4; i++) await sut.NoteSessionStartAsync();
        Assert.Equal(0, review.Requests);
        await sut.NoteSessionStartAsync();
        Assert.Equal(1, review.Requests);
    }
}

/// <summary>
/// Checks that queued progress reports merge per story, persist through localStorage and can be
/// removed once an upload has settled.
/// </summary>
public sealed class PendingProgressWriteQueueTests
{
    /// <summary>localStorage behind JS interop, as the web view holds it.</summary>
    private sealed class LocalStorage : IJSRuntime
    {
        public readonly Dictionary<string, string> Items = new();
        /// <summary>
        /// getItem returns the stored string or null; setItem stores its value; any other
        /// identifier returns default.
        /// </summary>
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args)
        {
            object? result = null;
            if (identifier == "localStorage.getItem") result = Items.GetValueOrDefault((string)args![0]!);
            else if (identifier == "localStorage.setItem") Items[(string)args![0]!] = (string)args[1]!;
            return ValueTask.FromResult((TValue)result!);
        }
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) => InvokeAsync<TValue>(identifier, args);
    }

    [Fact]
    public async Task Reading_and_listening_reports_coalesce_per_story_and_survive_a_restart()
    {
        var storage = new LocalStorage();
        var queue = new PendingProgressWriteQueue(storage);
        await queue.EnqueueAsync(7, 40, false, page: 3);
        await queue.EnqueueListeningAsync(7, 55, false, chapterId: 2, positionSeconds: 12.5);
        await queue.EnqueueAsync(8, 100, true);

        // A second queue over the same storage shows that entries survive a restart. Story 7's
        // reading and listening reports merged into one entry, and story 8 is the other.
        var reopened = new PendingProgressWriteQueue(storage);
        var items = await reopened.SnapshotAsync();
        Assert.Equal(2, items.Count);
        var story7 = items.Single(e => e.StoryId == 7);
        Assert.Equal((40, 3, 55, 12.5), (story7.PercentComplete, story7.Page!.Value, story7.AudioPercentComplete!.Value, story7.ListeningPositionSeconds!.Value));
    }

    [Fact]
    public async Task Removing_a_settled_snapshot_keeps_writes_that_arrived_after_it()
    {
        var queue = new PendingProgressWriteQueue(new LocalStorage());
        await queue.EnqueueAsync(1, 10, false);
        await queue.EnqueueAsync(2, 20, false);
        // The snapshot holds story 1 at 10 and story 2 at 20.
        var snapshot = await queue.SnapshotAsync();
        await queue.EnqueueAsync(2, 30, false);   // newer report for story 2 while the upload runs

        // Story 1 is removed, but story 2 stays because its entry changed to 30 after the snapshot
        // was taken.
        await queue.RemoveSettledAsync(snapshot);

        var left = Assert.Single(await queue.SnapshotAsync());
        Assert.Equal((2, 30), (left.StoryId, left.PercentComplete));
        await queue.ClearAsync();
        Assert.Equal(0, await queue.CountAsync());
    }
}

/// <summary>
/// Checks that Start primes every added target and that the readiness wait succeeds only for names
/// the primer knows.
/// </summary>
public sealed class ColdCachePrimerTests
{
    [Fact]
    public async Task Start_primes_every_target_and_readiness_waits_only_for_known_live_caches()
    {
        using var primer = new ColdCachePrimer(NullLogger<ColdCachePrimer>.Instance, TimeProvider.System);
        var live = new Dictionary<string, bool> { ["a"] = false, ["b"] = false };
        // Each target's prime delegate sets its own flag, the second delegate reads it for IsLive,
        // and the third clears it.
        foreach (var name in live.Keys.ToList())
            primer.Add(new ColdCacheTarget(name, (_, _) => { live[name] = true; return Task.CompletedTask; }, () => live[name], () => live[name] = false));

        primer.Start();

        Assert.True(await primer.WaitUntilLiveAsync(["a", "b"], TimeSpan.FromSeconds(5)));
        Assert.True(primer.IsLive("a") && primer.IsLive("b"));
        // An unregistered name never becomes live, so the wait returns false once its 50 ms run
        // out.
        Assert.False(await primer.WaitUntilLiveAsync(["unknown"], TimeSpan.FromMilliseconds(50)));
    }
}

/// <summary>
/// Disables parallel runs for this collection, because a culture test changes the process-wide
/// default cultures.
/// </summary>
[CollectionDefinition("Process culture", DisableParallelization = true)]
public sealed class ProcessCultureCollection;

[Collection("Process culture")]
public sealed class CultureServiceTests
{
    [Fact]
    public async Task Choosing_deutsch_on_the_language_page_makes_later_screens_ask_the_api_in_german()
    {
        await using var app = new AppPageHost();
        try
        {
            var cut = app.RenderAt("/settings/language");
            // Clicks the second radio in the language list, the Deutsch choice, and then makes the
            // JS culture getter answer "de-DE".
            cut.WaitForElements("li[role=radio]")[1].Click();
            app._ctx.JSInterop.Setup<string>("garreLorCulture.getCulture").SetResult("de-DE");

            var stories = app.RenderAt("/stories");

            // The request log must show a later page's API call carrying language=de.
            stories.WaitForAssertion(() => Assert.Contains(app._seen, r => r.Contains("language=de")));
        }
        finally
        {
            // Resets the process-wide default cultures so later tests run with the cultures they
            // would get otherwise.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = null;
        }
    }
}

public sealed class IapForegroundWaitTests
{
    [Fact]
    public async Task A_store_response_cancelled_before_the_wait_defers_it()
    {
        // An already-cancelled store response must give no response and the Deferred outcome, even
        // with a 5-second limit and a foreground check that returns true.
        var (response, outcome) = await GarreLor.App.Shared.Services.Iap.IapForegroundWait.WaitAsync(
            Task.FromCanceled<string>(new CancellationToken(canceled: true)),
            TimeSpan.FromSeconds(5),
            () => true,
            (interval, ct) => Task.Delay(interval, ct));

        Assert.Null(response);
        Assert.Equal(GarreLor.App.Shared.Services.Iap.IapWaitOutcome.Deferred, outcome);
    }
}

public sealed class TransientNetworkFailureTests
{
    [Fact]
    public void A_call_rejected_by_the_open_circuit_breaker_counts_as_a_connectivity_failure()
    {
        // A call rejected by Polly's open circuit breaker counts as transient, so it is treated as
        // a connectivity failure.
        Assert.True(TransientNetworkFailure.IsTransientIncludingInner(new Polly.CircuitBreaker.BrokenCircuitException()));
    }
}

public sealed class AudioPlayerStateTests
{
    /// <summary>
    /// Records each loaded URL and lets the test raise TrackEnded and NextRequested; the other
    /// events have empty accessors and never fire.
    /// </summary>
    private sealed class Engine : IAudioEngine
    {
        public readonly List<string> Loaded = new();
        public event Action<AudioEnginePosition>? PositionChanged { add { } remove { } }
        public event Action<bool>? PlayStateChanged { add { } remove { } }
        public event Action? TrackEnded;
        public event Action? Errored { add { } remove { } }
        public event Action? NextRequested;
        public event Action? PreviousRequested { add { } remove { } }
        /// <summary>
        /// The lock guards Loaded, because the test polls it while the player may be loading on
        /// another thread.
        /// </summary>
        public Task LoadAsync(AudioEngineTrack track) { lock (Loaded) Loaded.Add(track.Url); return Task.CompletedTask; }
        public Task PlayAsync() => Task.CompletedTask;
        public Task PauseAsync() => Task.CompletedTask;
        public Task SeekAsync(double seconds) => Task.CompletedTask;
        public Task StopAsync() => Task.CompletedTask;
        public void SetSkipAvailability(bool hasPrevious, bool hasNext) { }
        public void End() => TrackEnded?.Invoke();
        public void Next() => NextRequested?.Invoke();
    }

    /// <summary>
    /// One object acts as ad service, audience and consent at once: it always shows ads, always has
    /// consent, and serves a single fixed spot URL.
    /// </summary>
    private sealed class AdsForEveryone : GarreLor.Ads.Abstractions.IAudioAdService, GarreLor.Ads.Abstractions.IAdAudience, IAdvertisingConsent
    {
        public string ProviderName => "test";
        public Task<GarreLor.Ads.Abstractions.AudioAd> GetAudioAdAsync(GarreLor.Ads.Abstractions.AdPlacement placement, CancellationToken ct = default) =>
            Task.FromResult(new GarreLor.Ads.Abstractions.AudioAd(placement, "https://ads.example/spot.mp3"));
        public bool ShouldShowAds => true;
        public bool HasAdvertisingConsent => true;
        public string? TcString => null;
    }

    [Fact]
    public async Task Skipping_the_between_chapter_ad_still_completes_the_next_chapter()
    {
        await using var app = new AppPageHost();
        app._answers["/api/stories/7"] = """{"id":7,"title":"The Lantern","slug":"the-lantern","authorId":3,"chapterCount":2,"language":"en","adsEnabled":true}""";
        app._answers["/api/stories/7/audio"] = """
            {"storyId":7,"voiceName":"Ava","provider":0,"status":3,"tracks":[
              {"chapterId":11,"orderIndex":1,"blobUrl":"","durationSeconds":30,"status":2,"totalDurationSeconds":30,"segments":null},
              {"chapterId":12,"orderIndex":2,"blobUrl":"","durationSeconds":30,"status":2,"totalDurationSeconds":30,"segments":null}]}
            """;
        var sp = app._ctx.Services;
        var engine = new Engine();
        var ads = new AdsForEveryone();
        var player = new AudioPlayerState(sp.GetRequiredService<IJSRuntime>(), sp.GetRequiredService<IGarreLorApiClient>(),
            sp.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>(), ads, ads, ads, engine,
            sp.GetRequiredService<IAudioResumeStore>(), sp.GetRequiredService<GarreLor.App.Shared.Services.Offline.IOfflineAudioStore>(),
            sp.GetRequiredService<GarreLor.App.Shared.Services.Offline.IOfflineDownloadManager>());
        // Counts analytics recordEvent calls whose first argument is "audio_complete".
        int Completions() => app._ctx.JSInterop.Invocations["garrelorAnalytics.recordEvent"].Count(i => (string?)i.Arguments[0] == "audio_complete");

        await player.LoadAndPlayAsync(7);
        // With two chapters and adsEnabled, the end of chapter 1 makes the player load the
        // between-chapter ad.
        engine.End();                                                   // chapter 1 ends: the ad starts
        await WaitUntil(() => engine.Loaded.Contains("https://ads.example/spot.mp3"));
        engine.Next();                                                  // the listener skips the ad
        await WaitUntil(() => player.CurrentChapterIndex == 1);
        engine.End();                                                   // chapter 2 ends

        // Two completions must be recorded, so skipping the ad still advances to chapter 2 and
        // lets it count as complete.
        await WaitUntil(() => Completions() == 2);
    }

    /// <summary>
    /// Polls up to 100 times, 20 ms apart (about 2 seconds), then asserts, so a condition that
    /// never comes true fails the test.
    /// </summary>
    private static async Task WaitUntil(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(20);
        Assert.True(condition());
    }
}
