using GarreLor.Ads.Abstractions;
using GarreLor.App.Shared.Services.Ga4;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Media;

namespace GarreLor.App.Shared.Services;

public interface IAudioPlayerState
{
    /// <summary>
    /// This single event is the only change notification here, so subscribers re-read every
    /// property they show. SwitchVersionAsync takes an audio id, while LoadAndPlayAsync takes a
    /// story id.
    /// </summary>
    event Action? OnChanged;
    StoryDetailDto? CurrentStory { get; }
    StoryAudioDto? CurrentAudio { get; }
    int CurrentChapterIndex { get; }
    bool IsPlaying { get; }
    double Position { get; }
    double Duration { get; }
    bool IsLoading { get; }
    bool HasPrevious { get; }
    bool HasNext { get; }
    string? LastError { get; }
    Task LoadAndPlayAsync(int storyId);
    Task PlayAsync();
    Task PauseAsync();
    Task TogglePlayPauseAsync();
    Task SeekAsync(double seconds);
    Task NextChapterAsync();
    Task PreviousChapterAsync();
    Task CloseAsync();
    Task SwitchVersionAsync(int audioId);
}
