using System.Collections.Generic;

namespace GarreLor.Domain.Campaigns;

/// <summary>
/// Typed view of a campaign's richtext blocks: a content version plus the ordered list of blocks.
/// </summary>
public sealed record CampaignContent(
    int Version,
    IReadOnlyList<CampaignBlock> Blocks)
{
    /// <summary>
    /// Version number stamped on new content, including Empty.
    /// </summary>
    public const int CurrentVersion = 1;
    /// <summary>
    /// One shared instance serves every empty campaign; its block array is empty and cannot gain
    /// items.
    /// </summary>
    public static CampaignContent Empty { get; } = new(CurrentVersion, System.Array.Empty<CampaignBlock>());
}

/// <summary>
/// One richtext block. Optional fields cover every known type; <c>Type</c> selects which of them
/// apply.
/// </summary>
public sealed record CampaignBlock
{
    /// <summary>Which building block this is.</summary>
    public required string Type { get; init; }

    /// <summary>Primary text: heading/button/standfirst/summary label, cta/promise body, reassure line.</summary>
    public string? Text { get; init; }

    /// <summary>Heading level.</summary>
    public int? Level { get; init; }

    /// <summary>Free-form rich content: featuresHtml, testimonial body, faq answer.</summary>
    public string? Html { get; init; }

    /// <summary>Small-caps label above a FAQ question.</summary>
    public string? Label { get; init; }

    /// <summary>Button: link URL.</summary>
    public string? Url { get; init; }

    /// <summary>CTA/promise alignment.</summary>
    public string? Align { get; init; }

    // ── tile ──
    /// <summary>Tile / card: the image URL.</summary>
    public string? ImageUrl { get; init; }

    /// <summary>Tile: alt text.</summary>
    public string? Alt { get; init; }

    /// <summary>Tile: link target.</summary>
    public string? Href { get; init; }

    // ── story embeds ──
    /// <summary>Story embed: the id of the story whose metadata fills the card.</summary>
    public int? StoryId { get; init; }

    /// <summary>Story embed: the story's slug.</summary>
    public string? Slug { get; init; }

    // ── display overrides ──
    /// <summary>Display title override.</summary>
    public string? Title { get; init; }

    /// <summary>Display author override.</summary>
    public string? Author { get; init; }

    /// <summary>Display cover-image URL override.</summary>
    public string? CoverUrl { get; init; }

    /// <summary>Blurb override.</summary>
    public string? Blurb { get; init; }

    /// <summary>Size setting of the block.</summary>
    public int? Size { get; init; }
}
