using Microsoft.Extensions.Logging;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Keeps the bundled <b>starter set</b> from going stale.
///
/// <para>
/// This is a best-effort, throttled <b>refresh</b>: it pulls the current set
/// per language and saves the stories it reports. It also enforces the
/// <i>withdrawal</i> half: once a refresh succeeds for every requested
/// language, any bundled id the server did <i>not</i> offer back is evicted,
/// so an unpublished or pushed-out story stops being served offline.
/// </para>
///
/// <para>
/// The candidate ids are <i>server-reported</i>, never hardcoded here, and a
/// host that misses the refresh simply keeps what it has.
/// </para>
/// </summary>
public sealed class StarterSetRefresher(
    IGarreLorApiClient api,
    IOfflineStoryCache cache,
    IConnectivityState connectivity,
    IStarterSetStamp stamp,
    TimeProvider time,
    ILogger<StarterSetRefresher> logger)
{
    /// <summary>
    /// Minimum time between two successful refreshes.
    /// </summary>
    public static readonly TimeSpan RefreshInterval = TimeSpan.FromDays(30);

    /// <summary>
    /// Attempts a refresh if one is due and the host is reachable.
    /// </summary>
    /// <param name="languages">
    /// Languages to request the starter set in (one request per language).
    /// </param>
    /// <returns>
    /// <c>true</c> when at least one language refreshed, <c>false</c> when skipped or failed wholesale.
    /// </returns>
    public async Task<bool> RefreshIfDueAsync(
        IReadOnlyList<string> languages,
        CancellationToken ct = default)
    {
        // Both skips happen before the stamp is read, so the due-time check is never consumed by
        // an offline or unsupported host.
        if (!cache.IsSupported || !connectivity.IsOnline)
        {
            return false;
        }

        // now is captured before any request, so the stamp records the start of the refresh. For
        // example, with a start on day 0 the next refresh is due on day 30 even if this one took
        // minutes.
        var now = time.GetUtcNow();
        // With no stamp at all, the refresh is always due.
        if (stamp.LastRefreshUtc is { } last && now - last < RefreshInterval)
        {
            return false;
        }

        // Collects every id offered in any language. Only ids outside the union of all languages
        // are evicted.
        var keep = new HashSet<int>();
        var refreshedAny = false;
        var allSucceeded = true;
        try
        {
            foreach (var language in languages)
            {
                // Checked per language, so cancellation stops between requests. Stories already
                // saved stay saved.
                ct.ThrowIfCancellationRequested();
                var set = await api.GetStarterSetAsync(language, ct);
                if (set.Count == 0)
                {
                    // Nothing reported: a refused request or an empty set. The
                    // bundled set still serves, but this is a refresh FAILURE,
                    // not an empty-but-good one: it must not stamp, or a refused
                    // request would make this host miss the genuine refresh for
                    // another full interval.
                    logger.LogWarning(
                        "Starter-set refresh for {Language} returned nothing; keeping what is already cached.",
                        language);
                    allSucceeded = false;
                    continue;
                }

                foreach (var story in set)
                {
                    await cache.SaveAsync(story, OfflineCacheSource.Bundled, ct);
                    // An id is added to keep only after its save succeeds; a save that throws ends
                    // the run in the general catch before any eviction.
                    keep.Add(story.Id);
                }

                refreshedAny = true;
            }

            if (!refreshedAny)
            {
                // If every language came back empty, this is a failure: no sweep and no stamp.
                return false;
            }

            if (!allSucceeded)
            {
                // A language that reported nothing would make a sweep evict its
                // stories only to re-download them on the next success. So: no
                // withdrawal sweep, and no stamp — the next launch retries.
                logger.LogWarning(
                    "Starter-set refresh only partially succeeded; not stamping, so the next launch retries instead of waiting {Days} days.",
                    RefreshInterval.TotalDays);
                return true;
            }

            // Evict the bundled starter stories the server no longer offers.
            foreach (var bundled in await cache.ListBundledIdsAsync(ct))
            {
                if (!keep.Contains(bundled))
                {
                    await cache.EvictAsync(bundled, ct);
                }
            }

            // The stamp is written only after a full success, including the sweep.
            stamp.SetLastRefreshUtc(now);
            return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown rather than logged as a failure, and the stamp is left
            // unset.
            throw;
        }
        catch (Exception ex)
        {
            // Best-effort by design: the bundled set keeps serving after a failed refresh.
            logger.LogWarning(ex, "Starter-set refresh failed; the bundled set is untouched.");
            return false;
        }
    }
}
