/*
 * Builds relative storage paths for offline audio, keeping each story's files under one per-story
 * folder.
 */
namespace GarreLor.Offline.Abstractions;

public static class OfflineAudioPolicy
{
    /// <summary>
    /// Example: story 7, chapter 3 gives audio/7/3.mp3.
    /// </summary>
    public static string BlobPathFor(int storyId, int chapterId) =>
        $"audio/{storyId}/{chapterId}.mp3";

    public static string StoryAudioDirFor(int storyId) => $"audio/{storyId}";

    public static string MetadataBlobPathFor(int storyId) =>
        $"audio/{storyId}/metadata.json";
}
