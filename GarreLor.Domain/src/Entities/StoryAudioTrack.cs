/*
 * Per-chapter audio within one StoryAudio, ordered by OrderIndex. It holds the blob locations, the
 * generated markup, its duration, a status and its own list of segments.
 */
using System.Collections.Generic;

namespace GarreLor.Domain.Entities;

public class StoryAudioTrack : BaseEntity
{
    public int StoryAudioId { get; set; }
    public StoryAudio StoryAudio { get; set; }

    /// <summary>
    /// The chapter is referenced only by id, since the class has no Chapter navigation property.
    /// </summary>
    public int ChapterId { get; set; }
    public int OrderIndex { get; set; }
    public string BlobUrl { get; set; } = string.Empty;
    public string BlobName { get; set; } = string.Empty;
    public string SsmlBlobName { get; set; }
    public string GeneratedMarkup { get; set; }
    public double DurationSeconds { get; set; }
    public StoryAudioTrackStatus Status { get; set; }
    public string ErrorMessage { get; set; }

    public ICollection<StoryAudioSegment> Segments { get; set; } = new List<StoryAudioSegment>();
}
