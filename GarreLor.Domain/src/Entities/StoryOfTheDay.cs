/*
 * A daily pick that pairs a date and a locale with a story id and the time it was picked. It has
 * no Id and no Story navigation property.
 */
using System;

namespace GarreLor.Domain.Entities;

public class StoryOfTheDay
{
    public DateOnly Date { get; set; }

    public string Locale { get; set; } = string.Empty;

    public int StoryId { get; set; }

    public DateTime PickedAtUtc { get; set; }
}
