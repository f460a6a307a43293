/*
 * Keeps a TTL-cached copy of the Advertica zone list from the admin ads API, refreshed by at most
 * one caller at a time. A reader gets the current snapshot while it is fresh, or while another
 * caller holds the refresh lock. A failed or null fetch leaves the last list in place and restamps
 * the fetch time. Invalidate clears that stamp so the next call fetches again.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Services;

public sealed class AdverticaZoneState : IAdverticaZoneState, IDisposable
{
    public static readonly TimeSpan DefaultTtl = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan ApiTimeout = TimeSpan.FromSeconds(2);

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<AdverticaZoneState> _logger;
    private readonly TimeProvider _clock;
    private readonly TimeSpan _ttl;
    /// <summary>
    /// Reports whether any real API response has replaced the empty starting list.
    /// </summary>
    private volatile bool _hasLiveSnapshot;

    private IReadOnlyList<AdverticaZoneDto> _snapshot = Array.Empty<AdverticaZoneDto>();
    private DateTime _fetchedAt = DateTime.MinValue;
    private readonly SemaphoreSlim _refreshLock = new(1, 1);

    [Microsoft.Extensions.DependencyInjection.ActivatorUtilitiesConstructor]
    public AdverticaZoneState(IHttpClientFactory httpClientFactory, ILogger<AdverticaZoneState> logger, TimeProvider clock)
        : this(httpClientFactory, logger, clock, DefaultTtl) { }

    public AdverticaZoneState(
        IHttpClientFactory httpClientFactory,
        ILogger<AdverticaZoneState> logger,
        TimeProvider clock,
        TimeSpan ttl)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        _clock = clock;
        _ttl = ttl;
    }

    public IReadOnlyList<AdverticaZoneDto> Current => _snapshot;
    public bool HasLiveSnapshot => _hasLiveSnapshot;

    public async Task<IReadOnlyList<AdverticaZoneDto>> GetAsync(CancellationToken ct = default)
    {
        var now = _clock.GetUtcNow().UtcDateTime;
        if (now - _fetchedAt < _ttl)
        {
            return _snapshot;
        }

        // Before any fetch, a caller blocks up to two seconds for an in-flight refresh instead of
        // getting an empty list; after that, it never waits.
        var wait = _fetchedAt == DateTime.MinValue ? ApiTimeout : TimeSpan.Zero;
        var acquired = await _refreshLock.WaitAsync(wait, ct);
        if (!acquired)
        {
            return _snapshot;
        }

        try
        {
            // A caller that waited may find the holder of the lock already refreshed the list.
            now = _clock.GetUtcNow().UtcDateTime;
            if (now - _fetchedAt < _ttl)
            {
                return _snapshot;
            }

            var http = _httpClientFactory.CreateClient("AdsRuntimeConfigClient");
            using var budget = new CancellationTokenSource(ApiTimeout, _clock);
            // Either the two-second budget or the caller's token ends the request, and both end up
            // in the catch below.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct, budget.Token);
            var list = await http.GetFromJsonAsync<List<AdverticaZoneDto>>(
                "api/admin/ads/advertica-zones",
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
                    "AdverticaZoneState: /api/admin/ads/advertica-zones returned null — " +
                    "keeping the previous snapshot ({Count} zone(s)).", _snapshot.Count);
                // A null body counts as a finished attempt, so the unchanged list is served for a
                // full TTL before the next try.
                _fetchedAt = now;
            }

            return _snapshot;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "AdverticaZoneState refresh failed; serving last-known-good " +
                "({Count} zone(s), {EnabledCount} enabled).",
                _snapshot.Count,
                _snapshot.Count(z => z.Enabled));
            // Without this stamp, every call after a failure would hit the API again at once.
            _fetchedAt = now;
            return _snapshot;
        }
        finally
        {
            _refreshLock.Release();
        }
    }

    /// <summary>
    /// Resetting to MinValue makes the next GetAsync treat the cache as never fetched.
    /// </summary>
    public void Invalidate() => _fetchedAt = DateTime.MinValue;

    public void Dispose() => _refreshLock.Dispose();
}
