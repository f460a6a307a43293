/*
 * Caches the Advertica slot list fetched from the admin ads API for a time-to-live, so most reads
 * return at once without a request. Once the snapshot is stale, one caller at a time refreshes it
 * under a semaphore, and callers that find the lock taken get the old list. A null response or a
 * failure keeps the last list but still restamps the fetch time, so the next try waits a full TTL.
 * Invalidate forces the next GetAsync to refetch.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Services;

public sealed class AdverticaSlotState : IAdverticaSlotState, IDisposable
{
    public static readonly TimeSpan DefaultTtl = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan ApiTimeout = TimeSpan.FromSeconds(2);

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<AdverticaSlotState> _logger;
    private readonly TimeProvider _clock;
    private readonly TimeSpan _ttl;
    /// <summary>
    /// Becomes true only after a non-null list arrives; until then callers see the empty initial
    /// array.
    /// </summary>
    private volatile bool _hasLiveSnapshot;

    private IReadOnlyList<AdverticaSlotDto> _snapshot = Array.Empty<AdverticaSlotDto>();
    /// <summary>
    /// MinValue means never fetched or invalidated, which makes the freshness check fail.
    /// </summary>
    private DateTime _fetchedAt = DateTime.MinValue;
    private readonly SemaphoreSlim _refreshLock = new(1, 1);

    [Microsoft.Extensions.DependencyInjection.ActivatorUtilitiesConstructor]
    public AdverticaSlotState(IHttpClientFactory httpClientFactory, ILogger<AdverticaSlotState> logger, TimeProvider clock)
        : this(httpClientFactory, logger, clock, DefaultTtl) { }

    public AdverticaSlotState(
        IHttpClientFactory httpClientFactory,
        ILogger<AdverticaSlotState> logger,
        TimeProvider clock,
        TimeSpan ttl)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        _clock = clock;
        _ttl = ttl;
    }

    public IReadOnlyList<AdverticaSlotDto> Current => _snapshot;
    public bool HasLiveSnapshot => _hasLiveSnapshot;

    public async Task<IReadOnlyList<AdverticaSlotDto>> GetAsync(CancellationToken ct = default)
    {
        var now = _clock.GetUtcNow().UtcDateTime;
        // With the 30-second default, a fetch stamped at t=0 is served from cache to a call at
        // t=20 and refreshed by a call at t=31.
        if (now - _fetchedAt < _ttl)
        {
            return _snapshot;
        }

        // Only when no fetch is on record does a caller wait, up to two seconds, for the lock;
        // otherwise a busy lock means returning the stale snapshot immediately.
        var wait = _fetchedAt == DateTime.MinValue ? ApiTimeout : TimeSpan.Zero;
        var acquired = await _refreshLock.WaitAsync(wait, ct);
        if (!acquired)
        {
            return _snapshot;
        }

        try
        {
            // Rechecked because the caller that held the lock may have just refreshed.
            now = _clock.GetUtcNow().UtcDateTime;
            if (now - _fetchedAt < _ttl)
            {
                return _snapshot;
            }

            var http = _httpClientFactory.CreateClient("AdsRuntimeConfigClient");
            // Caps the request at ApiTimeout on the injected clock while still honouring the
            // caller's token.
            using var budget = new CancellationTokenSource(ApiTimeout, _clock);
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct, budget.Token);
            var list = await http.GetFromJsonAsync<List<AdverticaSlotDto>>(
                "api/admin/ads/advertica-slots",
                timeout.Token);
            if (list is not null)
            {
                _snapshot = list;
                _fetchedAt = now;
                _hasLiveSnapshot = true;
            }
            else
            {
                _logger.LogWarning(
                    "AdverticaSlotState: /api/admin/ads/advertica-slots returned null — " +
                    "keeping the previous snapshot ({Count} slot(s)).", _snapshot.Count);
                _fetchedAt = now;
            }

            return _snapshot;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "AdverticaSlotState refresh failed; serving last-known-good " +
                "({Count} slot(s), {ConfiguredCount} configured).",
                _snapshot.Count,
                // Count only enabled slots with a non-empty snippet.
                _snapshot.Count(s => s.Enabled && !string.IsNullOrWhiteSpace(s.Snippet)));
            // Stamping on failure, including cancellation, keeps every later call from retrying
            // until the TTL passes again.
            _fetchedAt = now;
            return _snapshot;
        }
        finally
        {
            _refreshLock.Release();
        }
    }

    /// <summary>
    /// Also brings back the blocking first-fetch wait for the next caller.
    /// </summary>
    public void Invalidate() => _fetchedAt = DateTime.MinValue;

    public void Dispose() => _refreshLock.Dispose();
}
