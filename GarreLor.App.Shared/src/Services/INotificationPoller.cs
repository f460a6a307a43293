/*
 * Polls for the unread count, exposing it and raising OnUnreadCountChanged; SetLiveBackoff takes
 * whether the live connection is up.
 */
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

public interface INotificationPoller
{
    event System.Action<int>? OnUnreadCountChanged;
    int CurrentUnreadCount { get; }
    Task StartAsync();
    void Stop();
    void SetLiveBackoff(bool liveConnected);
    Task RefreshAsync();
}
