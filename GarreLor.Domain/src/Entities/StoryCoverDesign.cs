/*
 * Saved cover editor state for a story: a JSON document, optional background and baked blob names,
 * and an update time. The class has no Id of its own, and StoryId is its only integer identifier.
 */
using System;

namespace GarreLor.Domain.Entities;

public class StoryCoverDesign
{
    public int StoryId { get; set; }
    public Story Story { get; set; }

    public string DocumentJson { get; set; } = string.Empty;

    public string BackgroundBlobName { get; set; }

    public string BakedBlobName { get; set; }
    public DateTime UpdatedAtUtc { get; set; }
}
