/*
 * Checks that the per-story audio blob paths nest under that story's directory.
 */
using GarreLor.Offline.Abstractions;

namespace GarreLor.Tests.OfflineAbstractions;

public class OfflineAudioPolicyTests
{
    [Fact]
    public void Chapter_audio_and_metadata_sit_under_the_story_directory()
    {
        var dir = OfflineAudioPolicy.StoryAudioDirFor(7) + "/";

        Assert.StartsWith(dir, OfflineAudioPolicy.BlobPathFor(7, 3));
        Assert.StartsWith(dir, OfflineAudioPolicy.MetadataBlobPathFor(7));
        Assert.NotEqual(OfflineAudioPolicy.BlobPathFor(7, 3), OfflineAudioPolicy.BlobPathFor(7, 4));
        // The trailing slash added to the directory keeps story 7's prefix from matching story 71.
        Assert.False(OfflineAudioPolicy.BlobPathFor(71, 3).StartsWith(dir, StringComparison.Ordinal));
    }
}
