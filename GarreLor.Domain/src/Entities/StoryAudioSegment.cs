/*
 * A piece of one audio track, ordered by Index. It holds its blob location, an optional SSML blob,
 * its duration, a character range, optional rewritten text, a status and an error message.
 */
namespace GarreLor.Domain.Entities;

public class StoryAudioSegment : BaseEntity
{
    public int StoryAudioTrackId { get; set; }
    public StoryAudioTrack StoryAudioTrack { get; set; }

    public int Index { get; set; }
    public string BlobUrl { get; set; } = string.Empty;
    public string BlobName { get; set; } = string.Empty;
    public string SsmlBlobName { get; set; }
    public double DurationSeconds { get; set; }
    /// <summary>
    /// The character range is kept as two ints, and no check is made here that CharStart is at most
    /// CharEnd.
    /// </summary>
    public int CharStart { get; set; }
    public int CharEnd { get; set; }
    public string RewrittenText { get; set; }
    public StoryAudioSegmentStatus Status { get; set; }
    public string ErrorMessage { get; set; }
}
