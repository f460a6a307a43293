using System;
using System.Collections.Generic;
using System.Linq;
using GarreLor.Domain;

namespace GarreLor.Domain.Entities.Ads;

/// <summary>
/// One house-ad impression / click event.
/// </summary>
public class HouseAdEvent : BaseEntity
{
    /// <summary>
    /// The house ad this event belongs to.
    /// </summary>
    public int HouseAdId { get; set; }
    public string Placement { get; set; } = string.Empty;
    public string? Language { get; set; }
    /// <summary>
    /// <see cref="HouseAdEventKinds.Impression"/> or
    /// <see cref="HouseAdEventKinds.Click"/>.
    /// </summary>
    public string Kind { get; set; } = string.Empty;
    /// <summary>
    /// When the event happened.
    /// </summary>
    public DateTime OccurredAt { get; set; }
}

/// <summary>
/// House-ad event kinds — the shared vocabulary for tracked impressions and click-throughs.
/// </summary>
public static class HouseAdEventKinds
{
    /// <summary>
    /// Stored spelling of the kinds; IsKnown compares ignoring case, so callers should normalise to
    /// these values before saving.
    /// </summary>
    public const string Impression = "Impression";
    public const string Click = "Click";

    /// <summary>
    /// Every valid kind; IsKnown checks against this list.
    /// </summary>
    public static readonly IReadOnlyList<string> All = [Impression, Click];

    /// <summary>
    /// Blank or null input is rejected, and the match ignores case.
    /// </summary>
    public static bool IsKnown(string kind) =>
        !string.IsNullOrWhiteSpace(kind)
        && All.Any(k => string.Equals(k, kind, StringComparison.OrdinalIgnoreCase));
}
