using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Refresh-on-read snapshot of the admin-configured AdMob ad-units
/// (<c>GET api/admin/ads/admob-units</c>), fronting every mobile AdMob
/// banner slot (the chapter tail ad, the per-screen sticky-bottom banners,
/// AdMob Inspector). The mobile composition root routes
/// <c>IAdsCatalogService</c>'s <c>GetAdMobUnitsAsync</c> through this state,
/// so the Admin → Ads → AdMob Units table is the single source of truth for
/// the live unit list. Twin of <see cref="AdSenseSlotState"/> /
/// <c>SponsorState.GetLunaAsync</c>.
/// Same swallow-and-serve contract as the other snapshots, with
/// <see cref="ColdCachePrimingHostedService"/> adding the optional bounded
/// startup prepare. A FIRST fetch that fails still returns <c>[]</c> — every
/// unit-dependent surface (the chapter tail ad, the sticky bottom banners,
/// AdMob Inspector) keys its visibility on "the resolved unit id is
/// present", so an empty list keeps each hidden until the API is reachable,
/// then a later refresh populates it. The HTTP client uses the Offline
/// <c>CircuitBreakerHandler</c> registration, so a sustained API outage
/// trips the breaker instead of hammering the API.
/// <para>
/// A refresh failure keeps the previous snapshot; the failure signal rides
/// on the outcome (<see cref="LastFetchFailure"/>), not on the data.
/// </para>
/// </summary>
/// <remarks>
/// Registered as a singleton in the mobile composition root (via
/// <c>AddMobileFoundation</c>'s <c>AddMobileAds</c> extension). The
/// implementation is the interface's concern so DI can register the
/// type directly (<c>AddSingleton&lt;IAdMobUnitState, AdMobUnitState&gt;()</c>);
/// tests drive deterministic scenarios through the clock and TTL seams.
/// </remarks>
public sealed class AdMobUnitState(
    IHttpClientFactory httpClientFactory,
    ILogger<AdMobUnitState> logger,
    TimeProvider clock,
    TimeSpan ttl) : IAdMobUnitState, IColdCacheFetchDiagnostics, IColdCachePrimeFetch, IDisposable
{
    /// <summary>
    /// Default refresh-on-read interval. 30s matches the sibling
    /// <c>AdSenseSlotState</c> / <c>SponsorState.LunaCacheDuration</c>
    /// cadence so an admin unit edit lands on every running session
    /// within ~30s. The inspector's own <c>IsStale</c> banner (the hub's
    /// stale timeout vs <c>SnapshotAt</c>) is a separate, longer clock.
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
    /// The primary-constructor parameters are copied into readonly fields so the body uses the
    /// _-prefixed names consistently.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly ILogger<AdMobUnitState> _logger = logger;
    private readonly TimeProvider _clock = clock;
    private readonly TimeSpan _ttl = ttl;

    /// <summary>
    /// Ambient column 3. Set true the first time the live snapshot
    /// endpoint answers non-null; never cleared (restart resets).
    /// </summary>
    private volatile bool _hasLiveSnapshot;

    /// <summary>
    /// Ambient column 4 — the most recent failed refresh attempt.
    /// <c>null</c> after a successful refresh.
    /// </summary>
    private volatile ColdCacheFailure? _lastFailure;

    /// <summary>
    /// Seams the refresh HTTP call through <see cref="IHttpClientFactory"/>
    /// (the mobile host's <c>ApiBaseAddress</c> at runtime) so the
    /// <c>GET api/admin/ads/admob-units</c> URL stays relative to the API
    /// root and the shared <c>CircuitBreakerHandler</c> applies — same shape
    /// as <c>AdSenseSlotState</c>/<c>AdsRuntimeConfigState</c>.
    /// </summary>
    /// <param name="httpClientFactory">
    /// The framework's named-client factory. The <c>AdsRuntimeConfigClient</c>
    /// client this requests is registered with the Offline
    /// <c>CircuitBreakerHandler</c> in the mobile composition root
    /// (via <c>AddMobileFoundation</c> → <c>AddMobileAds</c>), so transient
    /// failures count against the breaker.
    /// </param>
    /// <param name="logger">
    /// Source of the warning log emitted on refresh failure.
    /// </param>
    /// <param name="clock">
    /// Composition-root <see cref="TimeProvider"/> — production passes
    /// <c>TimeProvider.System</c>, the DiagnosticsExt integration tests pass
    /// their fake clock so the TTL window becomes deterministic (the
    /// pre-seam <c>DateTime.UtcNow</c> read was invisible to those tests).
    /// </param>
    /// <remarks>
    /// Registered as singleton by <c>AddMobileFoundation</c>'s
    /// <c>AddMobileAds</c> → <c>AddAdsFoundationServices</c> chain. The
    /// three-arg constructor keeps the DI shape so no caller
    /// has to thread the TTL (<see cref="DefaultTtl"/>) through the registration.
    /// </remarks>
    [Microsoft.Extensions.DependencyInjection.ActivatorUtilitiesConstructor]
    public AdMobUnitState(
        IHttpClientFactory httpClientFactory,
        ILogger<AdMobUnitState> logger,
        TimeProvider clock)
        : this(httpClientFactory, logger, clock, DefaultTtl)
    {
    }

    /// <summary>
    /// Last-known-good snapshot. Initial value is an empty list, so a host
    /// that fails its very first fetch serves a fully valid empty
    /// <see cref="IReadOnlyList{T}"/> — no consumer null-checks go stale,
    /// and every unit-dependent AdMob surface stays hidden (unit present is
    /// the gate) until the API is reachable. <see cref="IReadOnlyList{T}"/>
    /// is intentional: the snapshot is read by the mobile admin ads
    /// surface (inspector preview, fill-rate report) and a smarter
    /// caller could still wrap it in a defensive copy without
    /// committing the singleton to a mutable surface here.
    /// </summary>
    private IReadOnlyList<AdMobUnitDto> _snapshot = [];

    /// <summary>
    /// UTC timestamp of the most recent refresh attempt that was stamped
    /// (success, null body or failure).
    /// </summary>
    private DateTime _fetchedAt = DateTime.MinValue;

    /// <summary>
    /// Single-flight gate around <see cref="GetCoreAsync"/>'s refresh-on-read
    /// branch. A page resolve reads this snapshot repeatedly,
    /// and every render after the TTL window lapses would otherwise fire a
    /// concurrent <c>GET api/admin/ads/admob-units</c> — an accidental
    /// fan-out. The second waiter parks on the gate and then re-reads the
    /// fresh snapshot in the double-check below, so the in-flight request is
    /// shared and exactly one GET is issued per TTL window. Request bursts
    /// are otherwise bounded by the Offline breaker's failure-rate threshold.
    /// </summary>
    private readonly SemaphoreSlim _refreshLock = new(1, 1);

    /// <summary>
    /// The current snapshot without triggering a refresh.
    /// </summary>
    public IReadOnlyList<AdMobUnitDto> Current => _snapshot;

    /// <summary>
    /// Ambient column 3: <c>true</c> once the live endpoint has answered
    /// with a payload.
    /// </summary>
    public bool HasLiveSnapshot => _hasLiveSnapshot;

    /// <summary>
    /// Ambient column 4: the last failed refresh attempt, or <c>null</c>.
    /// </summary>
    public ColdCacheFailure? LastFetchFailure => _lastFailure;

    /// <summary>
    /// Resolves the current ad-unit snapshot, refreshing it from the API
    /// when the TTL window has elapsed. Returns the last-known-good
    /// snapshot on any refresh failure (timeout, transport error) so the
    /// renderers always see a valid list.
    /// </summary>
    /// <param name="ct">Cancellation token plumbed into the underlying
    /// <see cref="HttpClient.GetFromJsonAsync{T}(string, CancellationToken)"/>
    /// call.</param>
    /// <returns>
    /// The snapshot - either freshly fetched or the previous one when the
    /// TTL window is still warm or the refresh failed (network, non-success
    /// HTTP, deserialization error).
    /// </returns>
    public Task<IReadOnlyList<AdMobUnitDto>> GetAsync(CancellationToken ct = default) =>
        // Live-request path keeps the default bound; the cold-cache prime
        // threads a configured starting bound through PrimeAsync.
        GetCoreAsync(ApiTimeout, ct);

    /// <inheritdoc />
    public Task PrimeAsync(TimeSpan apiTimeout, CancellationToken ct = default) =>
        GetCoreAsync(apiTimeout > TimeSpan.Zero ? apiTimeout : ApiTimeout, ct);

    private async Task<IReadOnlyList<AdMobUnitDto>> GetCoreAsync(TimeSpan apiTimeout, CancellationToken ct)
    {
        // Refresh-on-read; serve last-known-good while the TTL window
        // is still warm — mirrors the AdSenseSlotState /
        // AdsRuntimeConfigState TTL read path.
        DateTime now = _clock.GetUtcNow().UtcDateTime;
        // _fetchedAt starts at DateTime.MinValue, so on a fresh or invalidated instance the
        // difference is huge and the refresh always runs. A zero or negative TTL also never
        // satisfies this test, so every read goes on to the gate.
        if (now - _fetchedAt < _ttl)
        {
            // Warm path: no lock and no I/O. The field is read as a whole reference, so a caller
            // sees either the old list or the new one, never a mix.
            return _snapshot;
        }

        // Zero-TTL consumers only reach here with nothing cached: bound the
        // wait for the in-flight fetch so a hung API can't stall a cold
        // consumer.
        TimeSpan gateWaitBudget = _fetchedAt == DateTime.MinValue ? apiTimeout : TimeSpan.Zero;
        // This wait sits outside the try on purpose. The finally must release only a gate that was
        // actually acquired. A caller-cancelled wait throws OperationCanceledException straight to
        // the caller, with nothing stamped. Once any attempt has been stamped the budget is zero,
        // so this only tests the gate and never parks. With a 2s budget and a fetch still hung,
        // the cold caller gets [] after 2s.
        if (!await _refreshLock.WaitAsync(gateWaitBudget, ct))
        {
            // Another caller holds the gate and is already refreshing, so this one serves the
            // current list rather than queue. Before any stamp that is the initial [].
            return _snapshot;
        }

        try
        {
            // Single-flight double-check: a concurrent waiter may have
            // refreshed the snapshot while this one queued on the gate.
            now = _clock.GetUtcNow().UtcDateTime;
            // The check uses the freshly read clock. With a fake clock that has not advanced, a
            // waiter released after a successful refresh returns here with no second GET.
            if (now - _fetchedAt < _ttl)
            {
                return _snapshot;
            }

            // Uniform hard bound on the snapshot call: combines
            // caller cancellation with a CancellationTokenSource timeout on
            // the injected clock. The framework's HttpClient.Timeout (~100s)
            // is far too long for a hung API, so without this bound a hung
            // endpoint would stall app boot on first profile resolve.
            HttpClient client = _httpClientFactory.CreateClient(AdsRuntimeConfigState.HttpClientName);
            using CancellationTokenSource budget = new(apiTimeout, _clock);
            using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(ct, budget.Token);
            // A non-success status (HttpRequestException), bad JSON (JsonException) or the 2s
            // budget firing (OperationCanceledException) all land in the catch below. A literal
            // JSON null body yields null instead.
            List<AdMobUnitDto>? response = await client.GetFromJsonAsync<List<AdMobUnitDto>>(
                "api/admin/ads/admob-units",
                timeout.Token);
            if (response is not null)
            {
                // The snapshot is replaced wholesale, never merged. A unit missing from the
                // response disappears from every consumer on this read.
                _snapshot = response;
                // The stamp is the instant read before the request, not after it. The window
                // therefore counts from request start: a 1.5s fetch leaves about 28.5s of warm
                // reads at the 30s default.
                _fetchedAt = now;
                // Ambient column 3: the first snapshot that carried a
                // payload (an empty server list IS real data and still
                // proves the transport), so the MAUI app and
                // ProSight stop reporting NotRun. Success path
                // clears any sticky failure detail so ProSight reports
                // a clean "OK" row.
                _hasLiveSnapshot = true;
                // _snapshot and _fetchedAt are written before these volatile flags. A reader that
                // sees HasLiveSnapshot true also finds the new snapshot in place.
                _lastFailure = null;
            }
            else
            {
                // API returned `null` body — don't
                // overwrite last-known-good with an empty array; keep the
                // previous snapshot and bump the TTL so we don't hammer
                // the API on every read during an upstream incident.
                // Mirrors AdSenseSlotState.
                _logger.LogWarning(
                    "AdMobUnitState: /api/admin/ads/admob-units returned null — keeping the previous snapshot ({Count} unit(s)).",
                    _snapshot.Count);
                // The null-body attempt is stamped like a failure, so the previous list keeps
                // being served for a full TTL before the next try.
                _fetchedAt = now;
                // Ambient column 4: diagnostic detail only — never
                // flips HasLiveSnapshot.
                _lastFailure = ColdCacheFailure.FromNullResponse("api/admin/ads/admob-units", _clock.GetUtcNow());
            }

            return _snapshot;
        }
        catch (Exception ex)
        {
            // Swallow-and-serve keeps every AdMob consumer a safe
            // no-ad spot during a refresh failure; a warning log follows.
            // Timeout disambiguation: a cancellation that did not come from
            // the caller's token is the bounded request timing out, which is
            // the ProSight ambient "request timed out" detail.
            _lastFailure = ColdCacheFailure.FromException(
                ex,
                _clock.GetUtcNow(),
                timedOut: ex is OperationCanceledException && !ct.IsCancellationRequested);
            // The configured count includes only enabled units with a non-blank UnitId. For
            // example, 3 units with one disabled and one blank id logs "3 unit(s), 1 configured".
            _logger.LogWarning(
                ex,
                "AdMobUnitState refresh failed; serving last-known-good ({Count} unit(s), {ConfiguredCount} configured).",
                _snapshot.Count,
                _snapshot.Count(static u => u.Enabled && !string.IsNullOrWhiteSpace(u.UnitId)));
            // Stamp the failure attempt so a sustained outage doesn't hit the
            // API on every read — the TTL check above honours this timestamp.
            // _snapshot is left intact: callers still see the previous
            // list.
            _fetchedAt = now;
            // The catch also covers caller cancellation after the gate was taken. That attempt is
            // stamped too, so the next caller waits out the TTL rather than retrying at once.
            return _snapshot;
        }
        finally
        {
            // Runs on every exit after a successful WaitAsync, including both early returns inside
            // the try. Without it the gate would stay held and every later stale read would serve
            // the old snapshot forever.
            _refreshLock.Release();
        }
    }

    /// <summary>
    /// Forces the next <see cref="GetAsync"/> call to refresh from the API
    /// regardless of TTL. Useful if an admin save endpoint wants to bust the
    /// cache after committing so the live mobile app picks up a unit
    /// addition / removal on its next ad-renderer paint.
    /// </summary>
    public void Invalidate() => _fetchedAt = DateTime.MinValue;

    /// <summary>
    /// Releases the single-flight <see cref="SemaphoreSlim"/>. The host owns
    /// this instance, so the DI container disposes it once at shutdown. The
    /// <see cref="_fetchedAt"/> / <c>_snapshot</c> fields are unaffected.
    /// </summary>
    public void Dispose()
    {
        // After this, any further stale read's WaitAsync on the disposed semaphore throws instead
        // of serving the snapshot.
        _refreshLock.Dispose();
    }
}
