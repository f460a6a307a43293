using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using GarreLor.Shared.DTOs.Ads;
using System.Net.Http.Json;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Process-local snapshot of the published house-ad creatives, fetched lazily and then
/// served synchronously to <see cref="DbHouseAdSource"/>.
/// </summary>
/// <remarks>
/// <b>An empty snapshot IS cached</b>: "no campaign published" is the common state, and without
/// caching it every rendered board would hit the API on every render.
/// </remarks>
public interface IHouseAdState : IColdCacheFetchDiagnostics, IColdCachePrimeFetch
{
    /// <summary>All published creatives (enabled and disabled). The source filters to the served set.</summary>
    IReadOnlyList<HouseAdDto> Current { get; }
    /// <summary>
    /// Returns the cached list while it is fresh, otherwise fetches; on failure it returns the
    /// previous list instead of throwing.
    /// </summary>
    Task<IReadOnlyList<HouseAdDto>> GetAsync(CancellationToken ct = default);

    /// <summary>
    /// <c>true</c> once a fetch settled with a list — even an empty one. Lets a caller tell "the
    /// live snapshot is genuinely empty" from "never collected" without a second request.
    /// </summary>
    bool HasLiveSnapshot { get; }

    /// <summary>Drops the snapshot's freshness so the next <see cref="GetAsync"/> re-fetches.</summary>
    void Invalidate();

    /// <summary>
    /// Priming ignores the caller's timeout here; the concrete class overrides this to honour it.
    /// </summary>
    Task IColdCachePrimeFetch.PrimeAsync(TimeSpan apiTimeout, CancellationToken ct) => GetAsync(ct);
}

public sealed class HouseAdState(
    IHttpClientFactory httpClientFactory,
    ILogger<HouseAdState> logger,
    TimeProvider clock,
    TimeSpan ttl) : IHouseAdState, IDisposable
{
    /// <summary>The constructor DI uses: the snapshot lives for <see cref="DefaultTtl"/>.</summary>
    [ActivatorUtilitiesConstructor]
    public HouseAdState(
        IHttpClientFactory httpClientFactory,
        ILogger<HouseAdState> logger,
        TimeProvider clock) : this(httpClientFactory, logger, clock, DefaultTtl)
    {
    }

    /// <summary>
    /// How long a settled snapshot stays fresh before the next <see cref="GetAsync"/> re-fetches, so a
    /// newly published ad shows up without a process restart.
    /// </summary>
    public static readonly TimeSpan DefaultTtl = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Per-fetch cap: one attempt is bounded by this budget linked into the caller's token, so a
    /// caller without a token cannot be held past it.
    /// </summary>
    public static readonly TimeSpan ApiTimeout = TimeSpan.FromSeconds(2);

    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly ILogger<HouseAdState> _logger = logger;
    private readonly TimeProvider _clock = clock;
    private readonly TimeSpan _ttl = ttl;

    private volatile bool _hasLiveSnapshot;

    // The last failed attempt, for diagnostics; cleared by a successful fetch.
    private volatile ColdCacheFailure? _lastFailure;

    private volatile IReadOnlyList<HouseAdDto> _snapshot = [];
    /// <summary>
    /// MinValue marks "never fetched" both for freshness and for the lock wait below; Invalidate
    /// resets to it.
    /// </summary>
    private DateTime _fetchedAt = DateTime.MinValue;

    // Held across the fetch so concurrent callers do not stampede a cold cache.
    private readonly SemaphoreSlim _refreshLock = new(1, 1);

    public IReadOnlyList<HouseAdDto> Current => _snapshot;

    public bool HasLiveSnapshot => _hasLiveSnapshot;

    public ColdCacheFailure? LastFetchFailure => _lastFailure;

    public Task<IReadOnlyList<HouseAdDto>> GetAsync(CancellationToken ct = default) =>
        GetCoreAsync(ApiTimeout, ct);

    /// <summary>IColdCachePrimeFetch: caller's admission cap, falls back to the built-in
    /// <see cref="ApiTimeout"/>.</summary>
    public Task PrimeAsync(TimeSpan apiTimeout, CancellationToken ct = default) =>
        GetCoreAsync(apiTimeout > TimeSpan.Zero ? apiTimeout : ApiTimeout, ct);

    private async Task<IReadOnlyList<HouseAdDto>> GetCoreAsync(TimeSpan apiTimeout, CancellationToken ct)
    {
        var now = _clock.GetUtcNow().UtcDateTime;
        if (now - _fetchedAt < _ttl)
        {
            return _snapshot;
        }

        // Only a cold cache waits for the lock, up to the fetch budget; once anything is cached,
        // callers that lose the race get the stale snapshot immediately.
        var lockWait = _fetchedAt == DateTime.MinValue
            ? apiTimeout
            : TimeSpan.Zero;
        // A false result means the wait timed out; caller cancellation throws here, outside the
        // try, so it reaches the caller.
        if (!await _refreshLock.WaitAsync(lockWait, ct))
        {
            return _snapshot;
        }

        try
        {
            // Re-checked under the lock because the holder before us may have just refreshed.
            now = _clock.GetUtcNow().UtcDateTime;
            if (now - _fetchedAt < _ttl)
            {
                return _snapshot;
            }

            var httpClient = _httpClientFactory.CreateClient("AdsRuntimeConfigClient");
            // The budget runs on the injected clock so tests can advance it; linking keeps the
            // caller's token effective too.
            using var budget = new CancellationTokenSource(apiTimeout, _clock);
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct, budget.Token);
            var creatives = await httpClient.GetFromJsonAsync<List<HouseAdDto>>(
                "api/admin/ads/house-ads",
                timeout.Token);

            // A genuinely empty creative list IS cached; a null response keeps the previous snapshot.
            if (creatives is not null)
            {
                _snapshot = creatives;
                // Uses the time read before the request, so a 2 s fetch with a 30 s TTL stays
                // fresh for about 28 s after it returns.
                _fetchedAt = now;
                // Latch after the snapshot write.
                _hasLiveSnapshot = true;
                _lastFailure = null;
            }
            else
            {
                _logger.LogWarning(
                    "HouseAdState: /api/admin/ads/house-ads returned null — keeping the previous snapshot ({Count}).",
                    _snapshot.Count);
                // Stamping the time even on a null reply or failure means a down API is retried at
                // most once per TTL rather than on every render.
                _fetchedAt = now;
                _lastFailure = ColdCacheFailure.FromNullResponse(
                    "api/admin/ads/house-ads",
                    _clock.GetUtcNow());
            }
        }
        catch (Exception ex)
        {
            // Serve the last-known-good snapshot; a cancellation not requested by the caller is a timeout.
            _lastFailure = ColdCacheFailure.FromException(
                ex,
                _clock.GetUtcNow(),
                timedOut: ex is OperationCanceledException && !ct.IsCancellationRequested);
            // Catches caller cancellation from the request as well; that case is logged and
            // swallowed, and the stale snapshot is returned.
            _logger.LogWarning(ex, "HouseAdState refresh failed; serving last-known-good ({Count} creative(s)).", _snapshot.Count);
            _fetchedAt = now;
        }
        finally
        {
            _refreshLock.Release();
        }

        return _snapshot;
    }

    public void Invalidate() => _fetchedAt = DateTime.MinValue;

    public void Dispose() => _refreshLock.Dispose();
}
