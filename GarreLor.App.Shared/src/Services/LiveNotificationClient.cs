using System.Globalization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Real-time notification client. Connects the browser to the
/// notification hub via the <c>garreLorNotificationsHub</c> JS helper
/// and forwards every received notification into the
/// <see cref="IToastService"/>.
///
/// <see cref="StartAsync"/> attaches to the hub; <see cref="DisposeAsync"/>
/// detaches and releases the JS object reference.
/// </summary>
public sealed class LiveNotificationClient : ILiveNotificationClient, IAsyncDisposable
{
    private readonly IJSRuntime _js;
    private readonly IToastService _toastService;
    private readonly INotificationPoller _poller;
    private readonly ILogger<LiveNotificationClient> _logger;
    /// <summary>
    /// Ids of every toast already shown, whether it came from the hub or the poller; these ids are
    /// never removed while the client lives.
    /// </summary>
    private readonly HashSet<int> _seenIds = new();

    private DotNetObjectReference<LiveNotificationClient>? _selfRef;
    private bool _attached;

    public bool IsConnected { get; private set; }

    /// <summary>
    /// Raised for every story activity broadcast the hub forwards. Activity is not
    /// deduplicated by notification id.
    /// </summary>
    public event Action<StoryActivityDto>? OnStoryActivity;

    public LiveNotificationClient(
        IJSRuntime js,
        IToastService toastService,
        INotificationPoller poller,
        ILogger<LiveNotificationClient> logger)
    {
        _js = js;
        _toastService = toastService;
        _poller = poller;
        _logger = logger;
        // Track every toast the service shows (hub or poller) so a
        // notification is never shown twice.
        _toastService.OnToast += TrackShownToast;
    }

    public async Task StartAsync()
    {
        // Set before the await so a second concurrent StartAsync does not attach twice; it is
        // reset on failure so a later call can retry.
        if (_attached) return;
        _attached = true;

        if (_selfRef is null)
        {
            _selfRef = DotNetObjectReference.Create(this);
        }

        try
        {
            await _js.InvokeVoidAsync("garreLorNotificationsHub.start", _selfRef);
        }
        catch (Exception ex)
        {
            // Allow a future StartAsync() to retry from a clean state.
            _logger.LogDebug(ex, "LiveNotificationClient: hub start failed (will rely on poller)");
            // The poller keeps delivering notifications while the hub is down, so a failed start
            // is only logged at debug level.
            _attached = false;
        }
    }

    public async Task StopAsync()
    {
        // Flags are cleared before the JS call so the client counts as detached even when stop
        // throws.
        _attached = false;
        IsConnected = false;

        try
        {
            await _js.InvokeVoidAsync("garreLorNotificationsHub.stop");
        }
        catch (Exception ex)
        {
            // Likely circuit teardown — JS is already gone. Best-effort swallow
            // rather than rethrowing during disposal.
            _logger.LogDebug(ex, "LiveNotificationClient: hub stop threw (likely circuit teardown).");
        }
    }

    /// <summary>
    /// Subscribe to activity updates for one story. Join failures are
    /// swallowed: a story page that cannot join simply shows no live views.
    /// </summary>
    public async Task JoinStoryAsync(int storyId)
    {
        try
        {
            await _js.InvokeVoidAsync("garreLorNotificationsHub.joinStory", storyId);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "LiveNotificationClient: joinStory failed for storyId={StoryId} — page will fall back to manual refresh", storyId);
        }
    }

    public async Task LeaveStoryAsync(int storyId)
    {
        try
        {
            await _js.InvokeVoidAsync("garreLorNotificationsHub.leaveStory", storyId);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "LiveNotificationClient: leaveStory threw for storyId={StoryId} (circuit/page tearing down).", storyId);
        }
    }

    [JSInvokable]
    public void OnNotificationReceived(NotificationDto notification)
    {
        // The hub may hand over a null payload; dropping it keeps the toast mapping from
        // dereferencing null.
        if (notification is null) return;

        // Dedupe by notification id — a reconnect can replay a notification
        // we already showed, and the poller may overlap with the hub.
        if (_seenIds.Contains(notification.Id))
        {
            _logger.LogDebug(
                "LiveNotificationClient: duplicate notificationId={Id} dropped (already shown).",
                notification.Id);
            return;
        }

        // The id is not added here; the OnToast handler records it once the toast service raises
        // the event.
        _toastService.Show(new ToastNotification(
            Id: notification.Id.ToString(CultureInfo.InvariantCulture),
            Title: notification.Title,
            Body: notification.Content,
            ActionUrl: notification.ActionUrl,
            Type: string.IsNullOrWhiteSpace(notification.Type) ? "info" : notification.Type));
    }

    [JSInvokable]
    public void OnConnected(bool connected)
    {
        IsConnected = connected;
        // Tell the notification poller to back off while the hub is connected.
        _poller.SetLiveBackoff(connected);
        _logger.LogDebug("LiveNotificationClient: hub {State}", connected ? "connected" : "disconnected");
    }

    [JSInvokable]
    public void OnStoryActivityReceived(StoryActivityDto activity)
    {
        // Activity is presence, not an inbox item: it goes through neither the
        // IToastService nor the _seenIds dedupe that guards stored notifications.
        if (activity is null) return;
        OnStoryActivity?.Invoke(activity);
    }

    private void TrackShownToast(ToastNotification toast)
    {
        // Only toasts with plain non-negative digit ids are tracked; for example "42" is recorded,
        // while "-1" or "abc" are ignored and cannot be deduplicated.
        if (int.TryParse(toast.Id, NumberStyles.None, CultureInfo.InvariantCulture, out var id))
        {
            _seenIds.Add(id);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribe first so the toast service no longer holds this instance once it is
        // disposed.
        _toastService.OnToast -= TrackShownToast;

        await StopAsync();
        _selfRef?.Dispose();
        _selfRef = null;
    }
}
