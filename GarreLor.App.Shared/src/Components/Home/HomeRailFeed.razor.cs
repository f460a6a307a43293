/*
 * Shows an endless feed of home rails. An InfiniteScroll pages the rails in, and each story rail
 * fills lazily once it is near the viewport. LoadNextPageAsync appends rails and records their
 * tokens, then flags OnAfterRenderAsync to attach a JS observer through garreLorLazyRails.attach.
 * Visibility calls arrive at OnRailVisibleAsync, which fetches stories and swaps the skeleton for
 * a StoryRail. If attaching fails, per-token timers fill rails after FallbackFillMs. The first
 * interaction with a filled rail triggers a single larger top-up. ResetAsync clears the shared
 * rail, token and fill state and swaps the cancellation source; DisposeAsync cancels work and
 * releases the JS handles.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Ads.Abstractions;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components.Home;

/// <summary>
/// Owns the "endless editorial feed" state and logic.
/// Appends one recommendation rail per page, lets its <c>InfiniteScroll</c> drive the next
/// page, and, the lazy part, fills each story rail only when it scrolls near the viewport.
/// </summary>
public class HomeRailFeed : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Once this many pages in a row come back null, paging stops; any successful page resets the
    /// count to zero.
    /// </summary>
    private const int MaxConsecutiveFailures = 2;
    private const int RailStoryCount = 12;
    private const int TopUpStoryCount = 20;

    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ILogger<HomeRailFeed> Logger { get; set; } = default!;
    [Inject] private IStringLocalizer<HomeResource> L { get; set; } = default!;
    [Inject] private IStringLocalizer<HomeRailsResource> LR { get; set; } = default!;

    /// <summary>Idle fallback: fill any still-unfilled rail this long after first paint (covers observer misses).</summary>
    [Parameter] public int FallbackFillMs { get; set; } = 6000;

    /// <summary>
    /// Rails in arrival order, ad slots included; rendering walks this list in the same order.
    /// </summary>
    private readonly List<HomeRailDto> _rails = [];
    /// <summary>
    /// Tokens that OnRailVisibleAsync will accept; a visibility call for any other token returns
    /// without fetching.
    /// </summary>
    private readonly HashSet<string> _tokens = [];
    /// <summary>
    /// A token's presence here is what switches its skeleton to a populated StoryRail.
    /// </summary>
    private readonly Dictionary<string, IReadOnlyList<StoryDto>> _filled = new();
    /// <summary>
    /// Tokens already topped up, so TopUpRailAsync fetches at most once per token until a reset.
    /// </summary>
    private readonly HashSet<string> _toppedUp = [];
    /// <summary>
    /// Tokens with a fetch in flight, read and written only under _fillLock so two
    /// near-simultaneous visibility calls start one fetch.
    /// </summary>
    private readonly HashSet<string> _filling = [];
    private readonly object _fillLock = new();
    /// <summary>
    /// Tokens that already have a fallback timer, so each gets at most one.
    /// </summary>
    private readonly HashSet<string> _fallbackArmed = [];
    /// <summary>
    /// Passed to fills and fallback timers; ResetAsync replaces it so work started before the reset
    /// is cancelled.
    /// </summary>
    private CancellationTokenSource _cts = new();
    private int _nextPage = 1;
    private bool _hasMore = true;
    /// <summary>
    /// Set when attaching the observer failed; while set, each newly loaded page also arms fallback
    /// timers for its rails.
    /// </summary>
    private bool _observerUnavailable;
    private bool _loading;
    private int _consecutiveFailures;
    /// <summary>
    /// Set by LoadNextPageAsync when a page adds rails and consumed once by the next
    /// OnAfterRenderAsync.
    /// </summary>
    private bool _reattachObserver;

    /// <summary>
    /// Each successful attach overwrites this, so only the latest handle is disposed.
    /// </summary>
    private IJSObjectReference? _jsHandle;
    private DotNetObjectReference<HomeRailFeed>? _dotnetRef;
    private bool _disposed;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With the flag off, nothing renders and LoadNextPageAsync returns early, so the feed
        // stays empty.
        if (!Flags.HomeEndlessFeedEnabled)
        {
            return;
        }

        // Render nothing until something is actually appendable — a dead <div> would otherwise occupy space between the hero rails.
        if (!_hasMore && _rails.Count == 0)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "home-rail-feed");
        builder.AddAttribute(2, "data-testid", "home-rail-feed");

        // Each rail becomes either an AdBanner or a lazy container, keyed by RailKey so existing
        // elements keep their identity as pages are appended.
        foreach (var rail in _rails)
        {
            if (rail.RailType == HomeRailType.AdSlot)
            {
                builder.OpenComponent<AdBanner>(3);
                builder.AddComponentParameter(4, "Placement", AdPlacement.HomeBetweenSections);
                builder.SetKey(RailKey(rail));
                builder.CloseComponent();
                continue;
            }

            var token = rail.RailToken;
            // A non-ad rail without a token has no way to be filled, so it is not rendered.
            if (token is null)
            {
                continue;
            }

            _filled.TryGetValue(token, out var stories);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "home-rail-feed__lazy");
            // The element carries its token and a "0"/"1" fill marker.
            builder.AddAttribute(7, "data-rail-token", token);
            builder.AddAttribute(8, "data-rail-filled", stories is null ? "0" : "1");
            builder.SetKey(RailKey(rail));

            if (stories is not null)
            {
                builder.OpenComponent<StoryRail>(9);
                builder.AddComponentParameter(10, "Title", HomeRailTitles.Compose(rail, LR));
                builder.AddComponentParameter(11, "Stories", stories);
                // The lambda captures this rail's token, so the first interaction tops up only
                // this rail.
                builder.AddComponentParameter(12, "OnFirstInteraction", EventCallback.Factory.Create(this, () => TopUpRailAsync(token)));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "home-rail-feed__lazy-header");
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "home-rail-feed__lazy-title");
                builder.AddContent(17, HomeRailTitles.Compose(rail, LR));
                builder.CloseElement();
                builder.CloseElement();

                // Placeholder of six cards shown until the rail's stories arrive.
                builder.OpenComponent<StoryRowSkeleton>(18);
                builder.AddComponentParameter(19, "ShowTitle", false);
                builder.AddComponentParameter(20, "CardCount", 6);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        // The end card appears only after paging stops and at least one rail was shown.
        if (!_hasMore && _rails.Count > 0)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "home-rail-feed__end os-card");
            builder.AddAttribute(23, "data-testid", "home-feed-end");
            builder.OpenElement(24, "h3");
            builder.AddContent(25, L["Home_FeedEndTitle"].Value);
            builder.CloseElement();
            builder.OpenElement(26, "p");
            builder.AddContent(27, L["Home_FeedEndBody"].Value);
            builder.CloseElement();
            builder.OpenElement(28, "a");
            builder.AddAttribute(29, "class", "os-button");
            builder.AddAttribute(30, "href", "/category");
            builder.AddContent(31, L["Home_FeedEndCta"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Rendered last, so the load trigger sits below the newest rails; it receives the loading
        // state that blocks overlapping loads.
        builder.OpenComponent<InfiniteScroll>(32);
        builder.AddComponentParameter(33, "HasMore", _hasMore);
        builder.AddComponentParameter(34, "IsLoading", _loading);
        builder.AddComponentParameter(35, "OnLoadMore", EventCallback.Factory.Create(this, LoadNextPageAsync));
        builder.AddComponentParameter(36, "NextHref", "/category");
        builder.CloseComponent();

        builder.CloseElement();
    }

    private static object RailKey(HomeRailDto rail)
    {
        // Example: an ad slot with no token at position 4 is keyed "AdSlot:4", while a tokened
        // rail is keyed by its token.
        return !string.IsNullOrEmpty(rail.RailToken) ? rail.RailToken : $"{rail.RailType}:{rail.Position}";
    }

    /// <summary>Fetches the next personalized feed page (rails only) and appends it. Single page forward in sequence; no-op while loading or when exhausted.</summary>
    public async Task LoadNextPageAsync()
    {
        // The _loading check keeps a second InfiniteScroll callback from starting a parallel fetch
        // of the same page.
        if (_loading || !_hasMore || !Flags.HomeEndlessFeedEnabled)
        {
            return;
        }

        _loading = true;
        try
        {
            var page = await Api.GetHomeRailFeedPageAsync(_nextPage);
            // With the limit at 2, a first null page leaves _hasMore true and _nextPage unchanged,
            // so the next callback retries the same page; a second null in a row ends the feed.
            if (page is null)
            {
                _consecutiveFailures++;
                if (_consecutiveFailures >= MaxConsecutiveFailures)
                {
                    _hasMore = false;
                    Logger.LogInformation("Home rail feed stopped after 2 consecutive failed pages (next page {Page}, {RailCount} rails shown)", _nextPage, _rails.Count);
                }
            }
            else
            {
                _consecutiveFailures = 0;
                foreach (var rail in page.Rails)
                {
                    _rails.Add(rail);
                    if (!string.IsNullOrEmpty(rail.RailToken))
                    {
                        _tokens.Add(rail.RailToken);
                    }
                }

                // The page number advances only on success.
                _nextPage++;
                _hasMore = page.HasMore;

                if (page.Rails.Count > 0)
                {
                    _reattachObserver = true; // OnAfterRenderAsync will re-observe the newly added rails
                }

                // The observer is still retried after the next render, but fallback timers are
                // armed now so the new rails fill even if that retry fails too.
                if (_observerUnavailable)
                {
                    ArmFallbackForUnfilledRails();
                }
            }
        }
        finally
        {
            // Cleared even when the API throws; the exception then propagates and the re-render
            // below is skipped.
            _loading = false;
        }

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Drops everything and restarts from page 1.</summary>
    public async Task ResetAsync()
    {
        // After disposal the cancellation source is disposed, so reset would fail.
        if (_disposed)
        {
            return;
        }

        _rails.Clear();
        _tokens.Clear();
        _filled.Clear();
        _toppedUp.Clear();
        lock (_fillLock)
        {
            _filling.Clear();
        }

        _fallbackArmed.Clear();
        _observerUnavailable = false;
        _nextPage = 1;
        _hasMore = true;
        _consecutiveFailures = 0;

        // The swap happens before the cancel, so fills and timers still holding the old token
        // stop, while new work picks up the fresh source. ResetAsync loads nothing itself; the
        // next LoadNextPageAsync fetches page 1.
        var oldCts = Interlocked.Exchange(ref _cts, new CancellationTokenSource());
        oldCts.Cancel();
        oldCts.Dispose();

        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only a render that follows a page adding rails attaches the observer.
        if (!_reattachObserver)
        {
            return;
        }

        // Cleared before the awaited attach, so later renders do not attach again for the same
        // page.
        _reattachObserver = false; // observe the newly added lazy containers

        // Nothing non-AdSlot and unfilled → nothing to observe.
        if (!_rails.Any(r => r.RailType != HomeRailType.AdSlot
                            && !string.IsNullOrEmpty(r.RailToken)
                            && !_filled.ContainsKey(r.RailToken!)))
        {
            return;
        }

        // Reached only when at least one tokened story rail is still unfilled.
        try
        {
            // One DotNetObjectReference is created and reused across every attach.
            _dotnetRef ??= DotNetObjectReference.Create(this);
            // Passes the callback target, a "300px" margin string and the fallback delay.
            _jsHandle = await JS.InvokeAsync<IJSObjectReference>("garreLorLazyRails.attach", _dotnetRef, "300px", FallbackFillMs);
            if (_jsHandle is null)
            {
                MarkObserverUnavailable(); // the observer could not be attached
            }
            else
            {
                _observerUnavailable = false;
            }
        }
        catch
        {
            // Any exception from attach is handled the same way as a null handle.
            MarkObserverUnavailable();
        }
    }

    private void MarkObserverUnavailable()
    {
        _observerUnavailable = true;
        // Routes every unfilled rail to the timer path.
        ArmFallbackForUnfilledRails(); // the timer below still actively fills anything left unfilled
    }

    private void ArmFallbackForUnfilledRails()
    {
        if (_disposed)
        {
            return;
        }

        foreach (var rail in _rails)
        {
            if (rail.RailType == HomeRailType.AdSlot)
            {
                continue;
            }

            var token = rail.RailToken;
            // Skips ad slots, tokenless rails, filled rails, and tokens that already have a timer,
            // because the Add call returns false for those.
            if (string.IsNullOrEmpty(token) || _filled.ContainsKey(token) || !_fallbackArmed.Add(token))
            {
                continue;
            }

            // Fire-and-forget; FallbackFillRailAsync catches its own exceptions, and the current
            // source's token lets a reset cancel the wait.
            _ = FallbackFillRailAsync(token, _cts.Token);
        }
    }

    private async Task FallbackFillRailAsync(string token, CancellationToken ct)
    {
        try
        {
            // Throws OperationCanceledException when a reset or dispose cancels during the wait.
            await Task.Delay(FallbackFillMs, ct);
            if (_filled.ContainsKey(token))
            {
                return; // the observer filled it in time — the common path
            }

            Logger.LogInformation("Home rail feed: rail {Token} still unfilled after {FallbackMs}ms — the intersection observer never fired for it; filling via the fallback (expected safety net).", token, FallbackFillMs);
            // Goes through the observer's own entry point, so the token check and in-flight lock
            // still prevent duplicate fetches.
            await OnRailVisibleAsync(token);
        }
        catch (OperationCanceledException)
        {
            // Superseded by reset/dispose.
        }
        catch (ObjectDisposedException)
        {
            // The component was disposed while we waited (its CTS was captured at arm time).
        }
        catch (Exception ex)
        {
            // API errors that OnRailVisibleAsync lets propagate end up logged here for
            // timer-driven fills.
            Logger.LogWarning(ex, "Home rail feed: fallback rail fill failed for {Token}.", token);
        }
    }

    /// <summary>Called from JS when a lazy rail scrolls near the viewport. Fetches its stories and swaps the skeleton for the populated rail.</summary>
    [JSInvokable]
    public async Task OnRailVisibleAsync(string token)
    {
        // This also ignores tokens cleared by ResetAsync.
        if (!_tokens.Contains(token))
        {
            return;
        }

        lock (_fillLock)
        {
            // The check and the add run together under the lock, so only the first caller
            // continues.
            if (_filled.ContainsKey(token) || !_filling.Add(token))
            {
                return; // already filled or a fetch is in flight
            }
        }

        try
        {
            // The token is captured before the await, so a later reset cancels this fetch.
            var ct = _cts.Token;
            var sw = Stopwatch.StartNew();
            var stories = await Api.LoadHomeRailAsync(token, RailStoryCount, ct);
            _filled[token] = stories;
            Logger.LogInformation("Feed rail {Token} filled after {ElapsedMs}ms ({Count} stories); skeleton replaced", token, sw.ElapsedMilliseconds, stories.Count);
            await InvokeAsync(StateHasChanged);
        }
        catch (OperationCanceledException)
        {
            // Superseded by a reset/dispose.
        }
        catch (ObjectDisposedException)
        {
            // The component was disposed while the fetch was in flight (its CTS had been captured above).
        }
        finally
        {
            // Runs on success, cancellation and error alike, so a failed fetch can be retried by a
            // later visibility call.
            lock (_fillLock)
            {
                _filling.Remove(token);
            }
        }
    }

    private async Task TopUpRailAsync(string token)
    {
        // The token stays in the set even if the fetch fails, so a failed top-up is not retried
        // until a reset.
        if (!_toppedUp.Add(token))
        {
            return;
        }

        try
        {
            // Requests 20 stories and replaces the 12 loaded on first fill.
            var stories = await Api.LoadHomeRailAsync(token, TopUpStoryCount);
            _filled[token] = stories;
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // Failure is logged at debug level, and the rail keeps its earlier stories.
            Logger.LogDebug(ex, "Feed rail {Token} top-up failed; keeping existing stories", token);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Repeated calls return early, so disposal happens once.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        // Pending fills and timers are cancelled before the JS calls are awaited.
        _cts.Cancel();

        if (_jsHandle is not null)
        {
            try
            {
                // The observer is disposed on the JS side before the reference is released; each
                // step has its own try so one failing does not skip the other.
                await _jsHandle.InvokeVoidAsync("dispose");
            }
            catch
            {
                // The circuit may already be gone — nothing to release.
            }

            try
            {
                await _jsHandle.DisposeAsync();
            }
            catch
            {
                // Same as above.
            }

            _jsHandle = null;
        }

        // Releases the object reference that was handed to JS.
        _dotnetRef?.Dispose();
        _dotnetRef = null;
        // Later reads of the source's token throw ObjectDisposedException, which the fill paths
        // catch.
        _cts.Dispose();
    }
}
