using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Refresh-on-read snapshot of the server-controlled ad runtime posture
/// (<c>GET api/admin/ads/runtime-config</c>, admin-edited in
/// Admin → Ads → Placements). Web ad rendering reads this state so it
/// honours the admin toggles — display enable, test mode, Monetag script,
/// Auto-ads, audio provider — without an app redeploy, on the same 30s TTL
/// cadence as the other runtime snapshots (<c>AdSenseSlotState</c>,
/// <c>AdMobUnitState</c>, <c>SponsorState.GetLunaAsync</c>).
/// Same swallow-and-serve contract: the initial
/// snapshot is every test-on/display-off value, so the first fetch failing
/// in production never renders an ad with an undetermined posture. A
/// posture transition between two fetched snapshots is logged.
/// </summary>
/// <remarks>
/// Registered as a singleton in the web composition root. The implementation
/// is the interface's concern so DI can register the type directly
/// (<c>AddSingleton&lt;IAdsRuntimeConfigState, AdsRuntimeConfigState&gt;()</c>);
/// tests drive deterministic scenarios through the clock and TTL seams.
/// </remarks>
public sealed class AdsRuntimeConfigState : IAdsRuntimeConfigState, IColdCacheFetchDiagnostics, IColdCachePrimeFetch, IDisposable
{

    /// <summary>
    /// Dedicated named HttpClient (registered with the Offline
    /// <c>CircuitBreakerHandler</c> in the web composition root, base
    /// address = the API host's <c>ApiBaseAddress</c>). Also used by the
    /// <see cref="AdMobUnitState"/> and <see cref="AdSenseSlotState"/>
    /// snapshots.
    /// </summary>
    public const string HttpClientName = "AdsRuntimeConfigClient";

    /// <summary>
    /// Framework <see cref="IHttpClientFactory"/> used to create the
    /// <see cref="HttpClientName"/> client for each refresh.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;

    /// <summary>
    /// Assigned once in the four-argument constructor, which the DI constructor chains into.
    /// </summary>
    private readonly ILogger<AdsRuntimeConfigState> _logger;
    private readonly TimeProvider _clock;
    private readonly TimeSpan _ttl;

    /// <summary>
    /// Ambient column 3. Set true the first time the live snapshot
    /// endpoint answers non-null; never cleared (restart resets).
    /// </summary>
    private volatile bool _hasLiveSnapshot;

    /// <summary>
    /// Ambient column 3 read-through: the resolved snapshot once it has
    /// carried a live payload, else <c>null</c>.
    /// </summary>
    public AdsRuntimeConfigDto? Current => _hasLiveSnapshot ? _snapshot : null;

    /// <summary>
    /// Ambient column 4 — the most recent failed refresh attempt (read
    /// by <see cref="ColdCachePrimingHostedService"/> to detail the timeout
    /// remediation). <c>null</c> after a successful refresh.
    /// </summary>
    private volatile ColdCacheFailure? _lastFailure;

    /// <summary>
    /// Ambient column 4: last failed refresh attempt, or null after a
    /// successful refresh. Keeps the failure instant and source addressable.
    /// </summary>
    public ColdCacheFailure? LastFetchFailure => _lastFailure;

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
    /// <c>TimeProvider.System</c>, integration tests pass their
    /// fake clock so the TTL window is deterministic.
    /// </param>
    /// <remarks>
    /// Registered as singleton in the web composition root via
    /// <c>AddSingleton&lt;IAdsRuntimeConfigState, AdsRuntimeConfigState&gt;()</c>.
    /// The three-arg constructor keeps the DI shape, so no caller has to
    /// thread the TTL (<see cref="DefaultTtl"/>) through.
    /// </remarks>
    [Microsoft.Extensions.DependencyInjection.ActivatorUtilitiesConstructor]
    public AdsRuntimeConfigState(
        IHttpClientFactory httpClientFactory,
        ILogger<AdsRuntimeConfigState> logger,
        TimeProvider clock)
        : this(httpClientFactory, logger, clock, DefaultTtl)
    {
    }

    /// <summary>
    /// Last-known-good snapshot. Initial value is <see cref="BootstrapSnapshot"/>, so a
    /// host that fails its very first fetch serves the all-off fail-CLOSED
    /// posture (display <c>Samples</c>, test-on, every mobile platform
    /// test-on) until the API is reachable.
    /// </summary>
    private AdsRuntimeConfigDto _snapshot = BootstrapSnapshot;

    /// <summary>
    /// UTC timestamp of the most recent refresh attempt the state chose to
    /// stamp. Updated on both success AND failure so a sustained API outage
    /// doesn't hit the API on every read — the TTL check honours this
    /// timestamp. <c>DateTime.MinValue</c> on a fresh instance so the first
    /// <see cref="GetAsync"/> call always fires a fetch.
    /// </summary>
    private DateTime _fetchedAt = DateTime.MinValue;

    /// <summary>
    /// Fail-closed initial snapshot for a state that has never reached the
    /// API: every test-on / display-off value — display <c>Samples</c> with
    /// test-mode ON, Monetag and Auto-ads off, every mobile platform in test
    /// mode, <c>Samples</c> audio, the 2-pages-before-first-ad backlog
    /// cadence — so every placement stays off or test-only until the real
    /// config is fetched. <see cref="AdsRuntimeConfigDto.SnapshotAt"/> is
    /// <c>DateTime.MinValue</c> (no real config observed). Single source of
    /// truth for the pre-first-fetch default.
    /// </summary>
    public static AdsRuntimeConfigDto BootstrapSnapshot { get; } = new()
    {
        WebDisplay = "Samples",
        WebTestMode = true,
        WebMonetagEnabled = false,
        WebAutoAdsEnabled = false,
        AndroidTestMode = true,
        IosTestMode = true,
        MacTestMode = true,
        WindowsTestMode = true,
        AudioProvider = "Samples",
        ChapterOneProsePageCount = 2,
        SnapshotAt = DateTime.MinValue,
    };

    /// <summary>
    /// Cross-session refresh cadence. Defaults to 30s, matching the
    /// <see cref="AdMobUnitState.DefaultTtl"/> snapshot TTL, so an admin
    /// posture change converges on running sessions within ~30s.
    /// </summary>
    public static readonly TimeSpan DefaultTtl = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Hard upper bound on the live snapshot call. 2s is generous for the
    /// API (a LAN HTTP call is ~10ms) while still capping the cold start:
    /// the layout's ProSight diagnostics awaits the first fetch, and a hung
    /// API must not stall app boot for the framework's full ~100s
    /// <c>HttpClient.Timeout</c>.
    /// </summary>
    public static readonly TimeSpan ApiTimeout = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Single-flight gate around <see cref="GetCoreAsync"/>'s refresh
    /// branch; mirrors the TTL-window gates in <see cref="AdMobUnitState"/>.
    /// A page resolve reads this snapshot repeatedly, so every
    /// render after the TTL window lapses would otherwise fire a concurrent
    /// <c>GET api/admin/ads/runtime-config</c>; the second waiter parks on
    /// the gate and re-reads the fresh snapshot in the double-check below,
    /// so the in-flight request is shared and exactly one GET is issued per
    /// TTL window. Request bursts are otherwise bounded by the Offline
    /// breaker's failure-rate threshold.
    /// </summary>
    private readonly SemaphoreSlim _refreshLock = new(1, 1);


    /// <param name="ttl">
    /// Refresh interval. Production wiring uses <see cref="DefaultTtl"/>.
    /// Integration tests pass <see cref="TimeSpan.Zero"/> to force a refresh
    /// on every read.
    /// </param>
    public AdsRuntimeConfigState(
        IHttpClientFactory httpClientFactory,
        ILogger<AdsRuntimeConfigState> logger,
        TimeProvider clock,
        TimeSpan ttl)
    {
        // Fields are set only here. _snapshot, _fetchedAt and the gate come from their
        // initializers, so a new instance starts on BootstrapSnapshot with the MinValue stamp.
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        _clock = clock;
        _ttl = ttl;
    }

    /// <inheritdoc />
    public Task<AdsRuntimeConfigDto> GetAsync(CancellationToken ct = default) =>
        // Live-request path keeps the default bound; the cold-cache prime
        // threads a configured starting bound through PrimeAsync.
        GetCoreAsync(ApiTimeout, ct);

    /// <inheritdoc />
    public Task PrimeAsync(TimeSpan apiTimeout, CancellationToken ct = default) =>
        GetCoreAsync(apiTimeout > TimeSpan.Zero ? apiTimeout : ApiTimeout, ct);

    private async Task<AdsRuntimeConfigDto> GetCoreAsync(TimeSpan apiTimeout, CancellationToken ct)
    {
        // Refresh-on-read; serve last-known-good while the TTL window
        // is still warm — mirrors the other runtime snapshots' TTL read path.
        DateTime now = _clock.GetUtcNow().UtcDateTime;
        // This passes immediately on a fresh instance only if the TTL exceeds the span since
        // MinValue, which it never does, so the first read fetches. Zero TTL refreshes on every
        // read.
        if (now - _fetchedAt < _ttl)
        {
            // Before the first live answer this returns BootstrapSnapshot, while Current returns
            // null. Callers of GetAsync always receive a non-null posture.
            return _snapshot;
        }

        // Zero-TTL consumers only reach here with nothing cached (the bootstrap
        // snapshot's MinValue stamp): bound the wait for the in-flight fetch
        // so a hung API can't stall a cold consumer.
        TimeSpan gateWaitBudget = _fetchedAt == DateTime.MinValue ? apiTimeout : TimeSpan.Zero;
        // A zero budget applies once any attempt has been stamped. Before that, a cold caller
        // waits up to apiTimeout (2s by default, or the prime bound) for the in-flight fetch, then
        // gets BootstrapSnapshot. The wait sits outside the try so an unacquired gate is never
        // released.
        if (!await _refreshLock.WaitAsync(gateWaitBudget, ct))
        {
            return _snapshot;
        }

        try
        {
            // Single-flight double-check: a concurrent waiter may have
            // refreshed the snapshot while this one queued on the gate.
            now = _clock.GetUtcNow().UtcDateTime;
            // The second clock read lets a waiter released after a completed refresh return the
            // new posture without a duplicate GET.
            if (now - _fetchedAt < _ttl)
            {
                return _snapshot;
            }

            // Uniform hard bound on the snapshot call: combines
            // caller cancellation with a CancellationTokenSource timeout on
            // the injected clock. The framework's HttpClient.Timeout (~100s)
            // is far too long for a hung API, so without this bound a hung
            // endpoint would stall app boot on first profile resolve.
            HttpClient client = _httpClientFactory.CreateClient(HttpClientName);
            using CancellationTokenSource budget = new(apiTimeout, _clock);
            using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(ct, budget.Token);
            // Non-success, bad JSON and the budget firing raise into the catch. Only a JSON null
            // body yields null here.
            AdsRuntimeConfigDto? response = await client.GetFromJsonAsync<AdsRuntimeConfigDto>(
                "api/admin/ads/runtime-config",
                timeout.Token);
            // The posture compare runs against _snapshot before it is replaced. The first live
            // answer is therefore compared with BootstrapSnapshot and logs if any listed field
            // differs from it.
            if (response is not null)
            {
                // Log only on a TRANSITION of the posture, so an idle
                // session doesn't log every 30s.
                bool postureChanged =
                    !string.Equals(response.WebDisplay, _snapshot.WebDisplay, StringComparison.OrdinalIgnoreCase)
                    || response.WebTestMode != _snapshot.WebTestMode
                    || response.WebMonetagEnabled != _snapshot.WebMonetagEnabled
                    || response.WebAutoAdsEnabled != _snapshot.WebAutoAdsEnabled
                    || response.AndroidTestMode != _snapshot.AndroidTestMode
                    || response.IosTestMode != _snapshot.IosTestMode
                    || response.MacTestMode != _snapshot.MacTestMode
                    || response.WindowsTestMode != _snapshot.WindowsTestMode
                    || !string.Equals(response.AudioProvider, _snapshot.AudioProvider, StringComparison.OrdinalIgnoreCase);
                // ChapterOneProsePageCount and SnapshotAt are not part of the compare. A change to
                // only those is still stored below but not logged. Display and audio names compare
                // case-insensitively, so "samples" vs "Samples" is not a transition.
                if (postureChanged)
                {
                    _logger.LogInformation(
                        "AdsRuntimeConfigState: transition detected — Web {OldWeb}/Test={OldWebTest}/Monetag={OldMonetag}/AutoAds={OldAutoAds} → {NewWeb}/Test={NewWebTest}/Monetag={NewMonetag}/AutoAds={NewAutoAds}; MobileTest(A/I/M/W) {OldA}/{OldI}/{OldM}/{OldW} → {NewA}/{NewI}/{NewM}/{NewW}; Audio {OldAudio} → {NewAudio} (SnapshotAt={SnapshotAt:o}).",
                        _snapshot.WebDisplay, _snapshot.WebTestMode, _snapshot.WebMonetagEnabled, _snapshot.WebAutoAdsEnabled,
                        response.WebDisplay, response.WebTestMode, response.WebMonetagEnabled, response.WebAutoAdsEnabled,
                        _snapshot.AndroidTestMode, _snapshot.IosTestMode, _snapshot.MacTestMode, _snapshot.WindowsTestMode,
                        response.AndroidTestMode, response.IosTestMode, response.MacTestMode, response.WindowsTestMode,
                        _snapshot.AudioProvider, response.AudioProvider, response.SnapshotAt);
                }

                // The whole DTO is replaced, including fields outside the posture compare.
                _snapshot = response;
                _fetchedAt = now;
                // From here on, Current returns the live snapshot instead of null.
                _hasLiveSnapshot = true;
                _lastFailure = null;
            }
            else
            {
                // API returned `null` body — keep the previous
                // snapshot and record the diagnostic detail.
                _logger.LogWarning(
                    "AdsRuntimeConfigState: /api/admin/ads/runtime-config returned null — keeping previous snapshot (Web={Web}, AndroidTest={AndroidTest}, IosTest={IosTest}, Audio={Audio}).",
                    _snapshot.WebDisplay,
                    _snapshot.AndroidTestMode,
                    _snapshot.IosTestMode,
                    _snapshot.AudioProvider);
                // Unlike the catch branch and the two sibling states, this branch does not stamp
                // _fetchedAt. The next read past the gate tries the API again instead of waiting
                // out the TTL. HasLiveSnapshot is left as it was.
                _lastFailure = ColdCacheFailure.FromNullResponse("api/admin/ads/runtime-config", _clock.GetUtcNow());
            }

            // Returns either the new response or, after a null body, the unchanged previous
            // snapshot. Before any live answer that is BootstrapSnapshot.
            return _snapshot;
        }
        catch (Exception ex)
        {
            // Swallow-and-serve keeps every ad render a safe no-ad spot
            // during a refresh failure; a warning log follows.
            // Timeout disambiguation mirrors AdMobUnitState: a cancellation
            // that did not come from the caller's token is the bounded
            // request timing out, which is the ProSight ambient
            // "request timed out" detail.
            _lastFailure = ColdCacheFailure.FromException(
                ex,
                _clock.GetUtcNow(),
                timedOut: ex is OperationCanceledException && !ct.IsCancellationRequested);
            // The log records the posture being served, which is BootstrapSnapshot with SnapshotAt
            // MinValue if no fetch has ever succeeded.
            _logger.LogWarning(
                ex,
                "AdsRuntimeConfigState refresh failed; serving last-known-good (Web={Web}, AndroidTest={AndroidTest}, IosTest={IosTest}, Audio={Audio}, SnapshotAt={SnapshotAt:o}).",
                _snapshot.WebDisplay,
                _snapshot.AndroidTestMode,
                _snapshot.IosTestMode,
                _snapshot.AudioProvider,
                _snapshot.SnapshotAt);
            // Stamp the failure attempt so a sustained outage doesn't hit the
            // API on every read — the TTL check above honours this timestamp.
            // _snapshot is left intact: callers still see the previous
            // values.
            _fetchedAt = now;
            // Caller cancellation after acquiring the gate is caught here too and stamped, holding
            // off the next fetch for one TTL.
            return _snapshot;
        }
        finally
        {
            // Released on every path after the gate was acquired, including the double-check
            // return. A missed release would stop all later refreshes, leaving stale reads on the
            // old posture.
            _refreshLock.Release();
        }
    }

    /// <summary>
    /// Forces the next <see cref="GetAsync"/> call to refresh from the API
    /// regardless of TTL.
    /// </summary>
    public void Invalidate() => _fetchedAt = DateTime.MinValue;

    /// <summary>
    /// Releases the single-flight <see cref="SemaphoreSlim"/>. The DI
    /// container disposes this singleton once at shutdown.
    /// </summary>
    public void Dispose() => _refreshLock.Dispose();
}
