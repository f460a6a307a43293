using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Polling-based notification delivery. Polls the notifications endpoint
/// every 45s, diffs against the previous batch by id, and surfaces unseen
/// entries through <see cref="IToastService"/> so the toast stack lights up
/// regardless of whether the live connection is healthy.
///
/// The first response after StartAsync seeds the seen-ids baseline silently
/// (we don't want to fire a toast for every notification already in the
/// inbox when the user signs in). Subsequent batches surface any unseen id.
/// </summary>
public sealed class NotificationPoller : INotificationPoller, IDisposable
{
    private static readonly TimeSpan NormalInterval = TimeSpan.FromSeconds(45);

    private readonly IGarreLorApiClient _api;
    private readonly IAuthState _authState;
    private readonly IToastService _toastService;
    private readonly ILogger<NotificationPoller> _logger;
    /// <summary>
    /// At most one tick holds this at a time; RunTickAsync waits zero time on it, so a busy lock
    /// drops the fire instead of queueing it.
    /// </summary>
    private readonly SemaphoreSlim _tickLock = new(1, 1);
    /// <summary>
    /// Ids already toasted or seeded; cleared by Stop so the next StartAsync reseeds from scratch.
    /// </summary>
    private readonly HashSet<int> _seenIds = new();
    private System.Threading.Timer? _timer;
    /// <summary>
    /// False until a seed succeeds; while false, each tick only retries the seed and shows no
    /// toasts.
    /// </summary>
    private bool _initialised;

    // Live unread count + event surface.
    private int _currentUnreadCount;

    // Adaptive cadence: once the live hub is connected the 45s poll is
    // redundant, so it drops to a 5-minute background safety-net. It snaps
    // back to 45s the moment the hub disconnects (polling becomes the only
    // delivery path). Hosts switch it via SetLiveBackoff.
    private static readonly TimeSpan BackoffInterval = TimeSpan.FromMinutes(5);
    private TimeSpan _currentInterval = NormalInterval;

    public event System.Action<int>? OnUnreadCountChanged;

    public int CurrentUnreadCount => _currentUnreadCount;

    // Concurrency guards: the _disposed flag + SemaphoreSlim(1,1) ensure two
    // ticks never run concurrently and a disposed timer is never touched.
    private volatile bool _disposed;

    public NotificationPoller(
        IGarreLorApiClient api,
        IAuthState authState,
        IToastService toastService,
        ILogger<NotificationPoller> logger)
    {
        _api = api;
        _authState = authState;
        _toastService = toastService;
        _logger = logger;
    }

    public async Task StartAsync()
    {
        // A running timer means StartAsync already ran; a second call must not reseed or create a
        // second timer.
        if (_timer is not null) return;
        // Signed-out users are never polled; the timer stays null, so a later StartAsync can still
        // start it.
        if (!_authState.IsLoggedIn) return;

        // Pre-seed the seen-ids with the current inbox so the first poll
        // doesn't toast everything. A failure here is non-fatal — we'll
        // toast a few extra items but the user-visible cost is small.
        await SeedBaselineAsync();

        // The first tick fires after one full interval; the baseline seed
        // above already populated the seen ids.
        _timer = new System.Threading.Timer(OnTick, null, _currentInterval, _currentInterval);
    }

    public void Stop()
    {
        _timer?.Dispose();
        _timer = null;
        // Clearing ids and the flag together makes the next sign-in seed silently again instead of
        // toasting the whole inbox.
        _seenIds.Clear();
        _initialised = false;

        // Subscribers hear about a drop to zero only when the count was nonzero, matching
        // PublishUnreadCount's change-only rule.
        if (_currentUnreadCount != 0)
        {
            _currentUnreadCount = 0;
            RaiseUnreadCountChanged(0);
        }
    }

    /// <summary>
    /// Switch the poll cadence based on live-hub state.
    /// Connected hub ⇒ the poll is a background safety-net → 5 min. Disconnected
    /// ⇒ polling is the only delivery path → 45s. No-op when unchanged; when
    /// the timer isn't running only the stored interval changes.
    /// </summary>
    public void SetLiveBackoff(bool liveConnected)
    {
        var target = liveConnected ? BackoffInterval : NormalInterval;
        if (_currentInterval == target) return;
        _currentInterval = target;
        // Change restarts the due time, so switching to 5 minutes delays the next tick by a full 5
        // minutes from now.
        _timer?.Change(_currentInterval, _currentInterval);
        _logger.LogDebug(
            "Notification poller interval → {Seconds}s (live={Live})",
            (int)_currentInterval.TotalSeconds, liveConnected);
    }

    /// <summary>
    /// A manual refresh shares the tick lock, so it is dropped when a timer tick is already in
    /// flight.
    /// </summary>
    public Task RefreshAsync() => RunTickAsync();

    public void Dispose()
    {
        // Set before disposing the lock so ticks that start now return before touching it.
        _disposed = true;
        _timer?.Dispose();
        _tickLock.Dispose();
    }

    /// <summary>
    /// Counts unread entries in the batch only, so the count covers just what the endpoint returns.
    /// </summary>
    private void PublishUnreadCount(IReadOnlyList<NotificationDto> snapshot)
    {
        var unread = 0;
        for (var i = 0; i < snapshot.Count; i++)
        {
            if (!snapshot[i].IsRead)
            {
                unread++;
            }
        }

        // Raises only on change, so identical polls cause no re-render in subscribers.
        if (unread == _currentUnreadCount)
        {
            return;
        }

        _currentUnreadCount = unread;
        RaiseUnreadCountChanged(unread);
    }

    private void RaiseUnreadCountChanged(int count)
    {
        // A throwing subscriber must not abort the tick, or its finally would still release but
        // later toasts and state updates would be lost.
        try
        {
            OnUnreadCountChanged?.Invoke(count);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "NotificationPoller subscriber threw while handling OnUnreadCountChanged({Count})", count);
        }
    }

    private async Task SeedBaselineAsync()
    {
        try
        {
            _ = _authState.IsLoggedIn;
            var batch = await _api.GetNotificationsAsync();

            foreach (var n in batch)
            {
                _seenIds.Add(n.Id);
            }

            // Set before publishing so a subscriber failure cannot leave the baseline unmarked.
            _initialised = true;

            _logger.LogDebug("Notification poller seeded baseline with {Count} existing ids", _seenIds.Count);
            PublishUnreadCount(batch);
        }
        catch (Exception ex)
        {
            // Baseline seed failure leaves _initialised false; the next
            // poll tick re-attempts the seed.
            _logger.LogDebug(ex, "Notification poller baseline seed threw");
        }
    }

    private void OnTick(object? state)
    {
        // Timer callbacks are synchronous; the task is discarded, and RunTickAsync handles its own
        // failures internally.
        _ = RunTickAsync();
    }

    private async Task RunTickAsync()
    {
        // Guards:
        //   (a) _disposed shortcut: a tick fired on the timer thread just
        //       before Dispose() must not touch the disposed SemaphoreSlim.
        //   (b) _tickLock SemaphoreSlim(1,1): on a slow network the previous
        //       tick may still be awaiting the HTTP call when the timer fires
        //       again. Overlapping ticks are dropped rather than queued.
        //   (c) try/finally Release: an exception never leaves the lock held.
        if (_disposed) return;

        bool acquired;
        try
        {
            acquired = await _tickLock.WaitAsync(TimeSpan.Zero);
        }
        catch (ObjectDisposedException)
        {
            // Dispose() raced us between the `_disposed` check and the
            // WaitAsync; bail without running.
            return;
        }

        if (!acquired)
        {
            // Previous tick still in flight — drop this fire rather than
            // queueing. Next timer fire will retry.
            return;
        }

        try
        {
            if (_disposed) return;
            if (!_authState.IsLoggedIn) return;

            if (!_initialised)
            {
                await SeedBaselineAsync();
                // The seeding tick toasts nothing; the next tick diffs against the fresh baseline.
                return;
            }

            IReadOnlyList<NotificationDto> batch;
            try
            {
                batch = await _api.GetNotificationsAsync();
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Notification poll tick threw");
                // A failed fetch keeps the previous unread count and seen ids unchanged.
                return;
            }

            // Diff against seen ids and toast each unseen entry in order.
            foreach (var n in batch)
            {
                if (_seenIds.Contains(n.Id)) continue;

                // Marked before Show so a throwing toast is never shown twice on later ticks.
                _seenIds.Add(n.Id);

                _logger.LogDebug(
                    "NotificationPoller: surfacing notificationId={Id} type={Type} via toast (poller fallback path).",
                    n.Id,
                    n.Type);
                _toastService.Show(new ToastNotification(
                    n.Id.ToString(CultureInfo.InvariantCulture),
                    n.Title,
                    n.Content,
                    n.ActionUrl,
                    string.IsNullOrWhiteSpace(n.Type) ? "info" : n.Type));
            }

            PublishUnreadCount(batch);
        }
        finally
        {
            try
            {
                _tickLock.Release();
            }
            catch (ObjectDisposedException)
            {
                // Dispose() ran during the tick; lock is already disposed.
                // Nothing more to do.
            }
        }
    }
}
