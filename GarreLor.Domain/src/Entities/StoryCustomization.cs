/*
 * A per-user customization of a story, with its placements stored as a JSON text, together with
 * the gift links that point back to it. StoryGiftLink belongs to a customization through
 * StoryCustomizationId and holds a token, an optional label and the time it was first opened.
 */
using System;
using System.Collections.Generic;

namespace GarreLor.Domain.Entities;

public class StoryCustomization : BaseEntity
{
    public int StoryId { get; set; }
    public Story Story { get; set; }
    public string UserId { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to the JSON text of an empty array rather than null, so it can be parsed without a
    /// null check.
    /// </summary>
    public string PlacementsJson { get; set; } = "[]";
    public ICollection<StoryGiftLink> GiftLinks { get; set; } = new List<StoryGiftLink>();
}

public class StoryGiftLink : BaseEntity
{
    public int StoryCustomizationId { get; set; }
    public string Token { get; set; } = string.Empty;
    public string Label { get; set; }
    public DateTime? FirstOpenedAt { get; set; }
    public StoryCustomization StoryCustomization { get; set; }
}
