/*
 * A snapshot of a story's cover design that keeps the JSON document, an optional baked blob name
 * and a creation time. It declares its own Id instead of deriving from BaseEntity.
 */
using System;

namespace GarreLor.Domain.Entities;

public class StoryCoverDesignRevision
{
    public int Id { get; set; }
    public int StoryId { get; set; }
    public Story Story { get; set; }

    public string DocumentJson { get; set; } = string.Empty;
    public string BakedBlobName { get; set; }
    public DateTime CreatedAtUtc { get; set; }
}
