/*
 * A log entry for a rating change. PreviousValue is null when no earlier value exists, and
 * ChangedAt records when the change happened.
 */
using System;

namespace GarreLor.Domain.Entities;

public class StoryRatingHistory : BaseEntity
{
    public int StoryId { get; set; }
    public Story Story { get; set; }

    public int AuthorId { get; set; }
    public Author Author { get; set; }

    public byte Value { get; set; }
    public byte? PreviousValue { get; set; }

    public DateTime ChangedAt { get; set; }
}
