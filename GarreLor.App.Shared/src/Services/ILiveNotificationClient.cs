/*
 * Async-disposable live client that starts and stops, joins or leaves a story by id, and raises
 * OnStoryActivity. The three On... methods take incoming notifications, connection state and story
 * activity.
 */
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

public interface ILiveNotificationClient : IAsyncDisposable
{
    bool IsConnected { get; }
    event Action<StoryActivityDto>? OnStoryActivity;
    Task StartAsync();
    Task StopAsync();
    Task JoinStoryAsync(int storyId);
    Task LeaveStoryAsync(int storyId);
    void OnNotificationReceived(NotificationDto notification);
    void OnConnected(bool connected);
    void OnStoryActivityReceived(StoryActivityDto activity);
}
