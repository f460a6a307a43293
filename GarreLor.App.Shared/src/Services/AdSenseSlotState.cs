using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Refresh-on-read snapshot of the admin-configured named AdSense slots
/// (<c>GET api/admin/ads/adsense-slots</c>), fronting every web AdSense
/// slot <c>&lt;ins&gt;</c> unit: the chapter-body inlines (position-banded),
/// the library discovery shelf's Container + Leaderboard, and the
/// AdSense Inspector. The Razor components
/// (<c>AdSenseSlotView</c>/<c>AdSenseInspector</c>) inject this
/// service and resolve each slot's inventory through <see cref="GetAsync"/>, so changing a
/// slot's inventory — or pausing one — in Admin → Ads → Adsense (+ Save
/// &amp; Push) lands on the next refresh-on-read (within
/// <see cref="DefaultTtl"/>) with no DDL and no redeploy. "Add a slot" /
/// "remove a slot" / "new region or position" is the separate
/// code-change path (gallery entry + placement point + deploy + push).
/// Twin of <see cref="SponsorState.GetLunaAsync"/> /
/// <see cref="AdMobUnitState"/>. Same swallow-and-serve contract. A FIRST
/// fetch that fails still returns <c>[]</c> — every
/// named-slot surface keys visibility on "the requested slot id is present",
/// so an empty list hides the slot units until the API is reachable, then a
/// later refresh populates them; unscoped fallback surfaces (Bridges between
/// chapters, Auto-ads-only loaders) still use their unchanged code/config
/// unit ids. The HTTP client uses the Offline <c>CircuitBreakerHandler</c>
/// registration, so a sustained API outage trips the breaker instead of
/// hammering the API.
/// </summary>
/// <remarks>
/// Registered as a singleton in the web composition root (via
/// <c>AddAdsFoundationServices</c>). The implementation is the interface's
/// concern so DI can register the type directly
/// (<c>AddSingleton&lt;IAdSenseSlotState, AdSenseSlotState&gt;()</c>); tests
/// drive deterministic scenarios through the clock and TTL seams.
/// </remarks>
public sealed class AdSenseSlotState(
    IHttpClientFactory httpClientFactory,
    ILogger<AdSenseSlotState> logger,
    TimeProvider clock,
    TimeSpan ttl) : IAdSenseSlotState, IDisposable
{
    /// <summary>
    /// Default refresh-on-read interval. 30s matches the sibling
    /// <see cref="SponsorState.LunaCacheDuration"/> cadence so an admin
    /// slot edit lands on every running session within ~30s.
    /// </summary>
    public static readonly TimeSpan DefaultTtl = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Hard upper bound on the live snapshot call. 2s is generous for the
    /// API (a LAN HTTP call is ~10ms) while still capping the cold start:
    /// the layout's ProSight diagnostics awaits the first fetch, and a hung
    /// API must not stall app boot for the framework's full ~100s
    /// <c>HttpClient.Timeout</c>. Same bound as
    /// <c>AdsRuntimeConfigState.ApiTimeout</c>.
    /// </summary>
    public static readonly TimeSpan ApiTimeout = TimeSpan.FromSeconds(2);
    /// <summary>
    /// The primary-constructor parameters are kept as readonly fields. _ttl is whatever the
    /// four-argument path passed, and DefaultTtl only applies via the three-argument constructor.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly ILogger<AdSenseSlotState> _logger = logger;
    private readonly TimeProvider _clock = clock;
    private readonly TimeSpan _ttl = ttl;

    /// <summary>
    /// Ambient column 3. Set true the first time the live snapshot
    /// endpoint answers non-null; never cleared (restart resets).
    /// </summary>
    private volatile bool _hasLiveSnapshot;

    /// <summary>
    /// Seams the refresh HTTP call through <see cref="IHttpClientFactory"/>
    /// (the web host's <c>ApiBaseAddress</c> at runtime) so the
    /// <c>GET api/admin/ads/adsense-slots</c> URL stays relative to the API
    /// root and the shared <c>CircuitBreakerHandler</c> applies — same shape
    /// as <c>AdMobUnitState</c>/<c>SponsorState</c>.
    /// </summary>
    /// <param name="httpClientFactory">
    /// The framework's named-client factory. The <c>AdsRuntimeConfigClient</c>
    /// client this requests is registered with the Offline
    /// <c>CircuitBreakerHandler</c> in the web composition root
    /// (via <c>AddAdsFoundationServices</c>), so transient failures count
    /// against the breaker.
    /// </param>
    /// <param name="logger">
    /// Source of the warning log emitted on refresh failure.
    /// </param>
    /// <param name="clock">
    /// Composition-root <see cref="TimeProvider"/> — production passes
    /// <c>TimeProvider.System</c>, integration tests may pass a fake clock so
    /// the TTL window is deterministic.
    /// </param>
    /// <remarks>
    /// Registered as singleton by <c>AddAdsFoundationServices</c>. The
    /// three-arg constructor keeps the DI shape so no caller
    /// has to thread the TTL (<see cref="DefaultTtl"/>) through the registration.
    /// </remarks>
    [Microsoft.Extensions.DependencyInjection.ActivatorUtilitiesConstructor]
    public AdSenseSlotState(
        IHttpClientFactory httpClientFactory,
        ILogger<AdSenseSlotState> logger,
        TimeProvider clock)
        : this(httpClientFactory, logger, clock, DefaultTtl)
    {
    }

    /// <summary>
    /// Last-known-good snapshot. Initial value is an empty list, so a host
    /// that fails its very first fetch serves a fully valid empty
    /// <see cref="IReadOnlyList{T}"/> — no renderer null-checks go stale,
    /// and every named-slot surface hides until the API is reachable (then a
    /// later refresh populates). <see cref="IReadOnlyList{T}"/> is
    /// intentional: the renderer only enumerates while rendering, and a
    /// smarter caller could still wrap the result in a defensive copy
    /// without committing the singleton to a mutable surface here.
    /// </summary>
    private IReadOnlyList<AdSenseSlotDto> _snapshot = [];

    /// <summary>
    /// UTC timestamp of the most recent refresh attempt that was stamped
    /// (success, null body or failure).
    /// </summary>
    private DateTime _fetchedAt = DateTime.MinValue;

    /// <summary>
    /// Single-flight gate around <see cref="GetAsync"/>'s refresh-on-read
    /// branch. A library-list circuit can hold many slot views, each
    /// rendering many times; every render after the TTL window lapses would
    /// otherwise fire a concurrent <c>GET api/admin/ads/adsense-slots</c> — an
    /// accidental fan-out. The second waiter parks here and then re-reads the
    /// fresh snapshot in the double-check below, so the in-flight request is
    /// shared and exactly one GET is issued per TTL window. Request bursts are
    /// otherwise bounded by the Offline breaker's failure-rate threshold.
    /// </summary>
    private readonly SemaphoreSlim _refreshLock = new(1, 1);

    /// <summary>
    /// The current snapshot without triggering a refresh.
    /// </summary>
    public IReadOnlyList<AdSenseSlotDto> Current => _snapshot;

    /// <summary>
    /// Ambient column 3: <c>true</c> once the live endpoint has answered
    /// with a payload.
    /// </summary>
    public bool HasLiveSnapshot => _hasLiveSnapshot;

    /// <summary>
    /// Resolves the current slot snapshot, refreshing it from the API when
    /// the TTL window has elapsed. Returns the last-known-good snapshot on
    /// any refresh failure (timeout, transport error) so the slot views
    /// always see a valid list.
    /// </summary>
    /// <param name="ct">Cancellation token plumbed into the underlying
    /// <see cref="HttpClient.GetFromJsonAsync{T}(string, CancellationToken)"/>
    /// call.</param>
    public async Task<IReadOnlyList<AdSenseSlotDto>> GetAsync(CancellationToken ct = default)
    {
        // Refresh-on-read; serve last-known-good while the TTL window
        // is still warm — mirrors the AdMobUnitState / AdsRuntimeConfigState
        // TTL read path.
        DateTime now = _clock.GetUtcNow().UtcDateTime;
        // MinValue as the initial or invalidated stamp guarantees this test fails, so the first
        // read always fetches. A zero TTL never passes it, so every read refreshes.
        if (now - _fetchedAt < _ttl)
        {
            return _snapshot;
        }

        // Single-flight gate (see _refreshLock). The wait is bounded — the
        // 2s budget with no snapshot to serve, none otherwise, in which case
        // the cached list is served while another caller refreshes.
        TimeSpan gateWaitBudget = _fetchedAt == DateTime.MinValue ? ApiTimeout : TimeSpan.Zero;
        // The wait sits outside the try so the finally releases only a gate this caller holds. A
        // cancelled wait throws to the caller without stamping.
        if (!await _refreshLock.WaitAsync(gateWaitBudget, ct))
        {
            // The serve-while-refreshing branch. Before any stamp this is the initial empty list,
            // so named slots stay hidden.
            return _snapshot;
        }

        try
        {
            // Single-flight double-check: a concurrent waiter may have
            // refreshed the snapshot while this one queued on the gate.
            now = _clock.GetUtcNow().UtcDateTime;
            // This re-reads the clock after the gate. A waiter queued behind a finished refresh
            // sees the new stamp and returns without issuing another GET.
            if (now - _fetchedAt < _ttl)
            {
                return _snapshot;
            }

            // Uniform hard bound on the snapshot call (2s): combines
            // caller cancellation with a CancellationTokenSource timeout on
            // the injected clock. The framework's HttpClient.Timeout (~100s)
            // is far too long for a hung API, so without this bound a hung
            // endpoint would stall app boot on first profile resolve.
            HttpClient client = _httpClientFactory.CreateClient(AdsRuntimeConfigState.HttpClientName);
            using CancellationTokenSource budget = new(ApiTimeout, _clock);
            using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(ct, budget.Token);
            // Non-success status, malformed JSON and the 2s budget all surface as exceptions into
            // the catch. Only a JSON null body reaches the else branch.
            List<AdSenseSlotDto>? response = await client.GetFromJsonAsync<List<AdSenseSlotDto>>(
                "api/admin/ads/adsense-slots",
                timeout.Token);
            if (response is not null)
            {
                // Whole-list replacement: a slot absent from the response is gone for every slot
                // view from this read on.
                _snapshot = response;
                // The pre-request instant is stamped, so the TTL runs from request start, not from
                // response arrival.
                _fetchedAt = now;
                // Ambient column 3: the first snapshot that carried a
                // payload (an empty server list IS real data and still
                // proves the transport), so the app and
                // ProSight stop reporting NotRun.
                _hasLiveSnapshot = true;
            }
            else
            {
                // API returned `null` body — don't
                // overwrite last-known-good with an empty array; keep the
                // previous snapshot and bump the TTL so we don't hammer
                // the API on every read during an upstream incident.
                _logger.LogWarning(
                    "AdSenseSlotState: /api/admin/ads/adsense-slots returned null — keeping the previous snapshot ({Count} slot(s)).",
                    _snapshot.Count);
                // A null body is stamped like a failure, so the API is retried only after the TTL
                // lapses. HasLiveSnapshot is left unchanged.
                _fetchedAt = now;
            }

            // The same return serves both the new list and the kept previous list after a null
            // body.
            return _snapshot;
        }
        catch (Exception ex)
        {
            // Swallow-and-serve keeps every named-slot consumer a safe
            // no-ad spot during a refresh failure; a warning log follows.
            _logger.LogWarning(
                ex,
                "AdSenseSlotState refresh failed; serving last-known-good ({Count} slot(s), {ConfiguredCount} configured).",
                _snapshot.Count,
                _snapshot.Count(static s => s.Enabled && !string.IsNullOrWhiteSpace(s.SlotId)));
            // Stamp the failure attempt so a sustained outage doesn't hit the
            // API on every read — the TTL check above honours this timestamp.
            // _snapshot is left intact: callers still see the previous
            // list.
            _fetchedAt = now;
            // Caller cancellation after the gate was taken is also caught here and stamped, so it
            // suppresses retries for one TTL like any other failure.
            return _snapshot;
        }
        finally
        {
            // This pairs with the successful WaitAsync only, including the double-check early
            // return. Skipping it would leave the gate held and freeze refreshes.
            _refreshLock.Release();
        }
    }

    /// <summary>
    /// Forces the next <see cref="GetAsync"/> call to refresh from the API
    /// regardless of TTL. Useful if an admin save endpoint wants to bust the
    /// cache after committing so a live session picks up a slot's new unit
    /// id on its next slot paint.
    /// </summary>
    public void Invalidate() => _fetchedAt = DateTime.MinValue;

    /// <summary>
    /// Releases the single-flight <see cref="SemaphoreSlim"/>. The host owns
    /// this instance, so the DI container disposes it once at shutdown. The
    /// <see cref="_fetchedAt"/> / <see cref="_snapshot"/> fields are
    /// unaffected.
    /// </summary>
    public void Dispose() => _refreshLock.Dispose();
}
