using System;
using System.Collections.Generic;

namespace GarreLor.Domain.Entities.Social;

/// <summary>
/// One row per calendar day (<see cref="PickDate"/>). <see cref="Slots"/> holds the day's
/// planned slots; an empty <see cref="Slots"/> collection is the "not yet planned" state.
/// </summary>
public class CategoryPickPlan
{
    public int Id { get; set; }

    /// <summary>
    /// Locale the day's picks are planned for.
    /// </summary>
    public string Locale { get; set; } = string.Empty;

    /// <summary>
    /// Calendar day the plan covers.
    /// </summary>
    public DateOnly PickDate { get; set; }

    /// <summary>
    /// When the plan row was written.
    /// </summary>
    public DateTime CreatedUtc { get; set; }

    /// <summary>
    /// An empty list means the day is not yet planned, so check for an empty list, not for null.
    /// </summary>
    public List<CategoryPickSlot> Slots { get; set; } = new();
}
