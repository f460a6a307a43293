using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Cache of the anonymous Monetag database-zone table.
///
/// <b>Refresh discipline:</b> the network is consulted at most once per TTL
/// (<see cref="DefaultTtl"/> by default); a semaphore makes concurrent readers share ONE call;
/// a <see cref="ApiTimeout"/> budget bounds the read; and <b>last-known-good</b> serving means a
/// failed refresh keeps the previous snapshot and never throws to the reader.
/// </summary>
public sealed class MonetagZoneState : IMonetagZoneState, IDisposable
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<MonetagZoneState> _logger;
    private readonly TimeProvider _clock;
    private readonly TimeSpan _ttl;
    // Marks the constructor dependency injection should use; the four-argument overload takes a TTL.
    [Microsoft.Extensions.DependencyInjection.ActivatorUtilitiesConstructor]
    public MonetagZoneState(IHttpClientFactory httpClientFactory, ILogger<MonetagZoneState> logger, TimeProvider clock)
        : this(httpClientFactory, logger, clock, DefaultTtl) { }
    // Initialized empty so a reader during the first fetch sees an empty snapshot, never null.
    private IReadOnlyList<MonetagZoneDto> _snapshot = [];
    private DateTime _fetchedAt = DateTime.MinValue;
    private readonly SemaphoreSlim _refreshLock = new(1, 1);

    /// <summary>The default refresh cadence: 30 seconds.</summary>
    public static readonly TimeSpan DefaultTtl = TimeSpan.FromSeconds(30);

    /// <summary>The per-read timeout budget: 2 seconds.</summary>
    public static readonly TimeSpan ApiTimeout = TimeSpan.FromSeconds(2);

    public MonetagZoneState(
        IHttpClientFactory httpClientFactory,
        ILogger<MonetagZoneState> logger,
        TimeProvider clock,
        TimeSpan ttl)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        _clock = clock;
        _ttl = ttl;
    }

    public async Task<IReadOnlyList<MonetagZoneDto>> GetAsync(CancellationToken ct = default)
    {
        // All TTL arithmetic uses the injected TimeProvider, so tests can move time without
        // waiting.
        var now = _clock.GetUtcNow().UtcDateTime;
        // MinValue makes this difference huge, so a first read or an invalidated state always
        // falls through to a fetch.
        if (now - _fetchedAt < _ttl)
        {
            return _snapshot;
        }

        // Once a snapshot has been fetched, readers arriving during a refresh take the
        // last-known-good immediately. Only a first (or invalidated) fetch waits, bounded by ApiTimeout.
        var acquired = await _refreshLock.WaitAsync(
            _fetchedAt == DateTime.MinValue ? ApiTimeout : TimeSpan.Zero, ct);
        // A reader that times out waiting, or that finds a refresh already running, gets the
        // current snapshot, which is empty before the first fetch.
        if (!acquired)
        {
            return _snapshot;
        }

        // The lock is held from here until the finally block, so only one HTTP call is ever in
        // flight.
        try
        {
            // A waiter that acquired after a sibling already refreshed must not re-consult.
            now = _clock.GetUtcNow().UtcDateTime;
            if (now - _fetchedAt < _ttl)
            {
                return _snapshot;
            }

            var client = _httpClientFactory.CreateClient("AdsRuntimeConfigClient");
            // The budget timer runs on the same TimeProvider, so a fake clock also drives the
            // timeout.
            using var budget = new CancellationTokenSource(ApiTimeout, _clock);
            // Linking the tokens lets either the caller's cancellation or the two-second budget
            // abort the read.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, budget.Token);
            var fresh = await client.GetFromJsonAsync<List<MonetagZoneDto>>(
                "api/admin/ads/monetag-zones", linked.Token);
            if (fresh is not null)
            {
                _snapshot = fresh;
            }
            else
            {
                // A null body must NOT clobber the last-known-good snapshot.
                _logger.LogWarning(
                    "MonetagZoneState: /api/admin/ads/monetag-zones returned null — keeping the previous snapshot ({Count} zone(s)).",
                    _snapshot.Count);
            }

            // The TTL restarts even after a null body, so a stream of null responses is retried
            // once per TTL rather than on every read.
            _fetchedAt = now;
            return _snapshot;
        }
        catch (Exception ex)
        {
            // Last-known-good: the reader never sees an exception and the previous snapshot keeps serving.
            _logger.LogWarning(ex,
                "MonetagZoneState refresh failed; serving last-known-good ({Count} zone(s), {EnabledCount} enabled).",
                _snapshot.Count, _snapshot.Count(z => z.Enabled));
            // A caller's cancellation also lands here and delays the next fetch by one TTL for
            // every reader.
            _fetchedAt = now; // back off one TTL before retrying.
            return _snapshot;
        }
        finally
        {
            // The lock is released in finally so a throwing fetch never leaves later readers
            // locked out.
            _refreshLock.Release();
        }
    }

    /// <summary>
    /// Marks the cached snapshot stale so the next reader refreshes instead of waiting out the TTL.
    /// The previous snapshot is kept and still served if that refresh fails.
    /// </summary>
    public void Invalidate() => _fetchedAt = DateTime.MinValue;

    /// <summary>
    /// Only the semaphore is disposed; HttpClient instances from the factory are not owned by this
    /// class.
    /// </summary>
    public void Dispose() => _refreshLock.Dispose();
}
