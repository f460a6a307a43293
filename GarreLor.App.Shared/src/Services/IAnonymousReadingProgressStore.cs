using GarreLor.Offline.Abstractions;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Reading and listening progress are written by separate calls. GetAllAsync returns entries keyed
/// by story id.
/// </summary>
public interface IAnonymousReadingProgressStore
{
    Task<IReadOnlyDictionary<int, AnonymousReadingProgressEntry>> GetAllAsync();
    Task SetAsync(int storyId, int percent, bool isCompleted, int? page = null, int? chapterId = null, int? characterOffset = null);
    Task SetListeningAsync(int storyId, int audioPercent, bool isAudioCompleted, int? chapterId = null, double? positionSeconds = null);
    Task ClearAsync();
}
