using GarreLor.Domain.Entities.Trophies;

namespace GarreLor.Shared.DTOs.Trophies;

/// <summary>
/// Wire shape for a trophy the caller has earned but has not yet been notified
/// about, carrying the display fields, the credits amount and the earn timestamp.
/// </summary>
/// <remarks>
/// The field names mirror <see cref="TrophyDto"/>
/// (Code/Name/NameDe/Description/DescriptionDe/Rarity/ImageBlobName).
/// </remarks>
public sealed record UnnotifiedTrophyDto
{
    /// <summary>Unique string code (e.g. <c>first-tale</c>, <c>fire-and-storm</c>).</summary>
    public required string Code { get; init; }
    /// <summary>English display name.</summary>
    public required string Name { get; init; }
    /// <summary>German display name.</summary>
    public required string NameDe { get; init; }
    /// <summary>English unlock-hint description.</summary>
    public required string Description { get; init; }
    /// <summary>German unlock-hint description.</summary>
    public required string DescriptionDe { get; init; }
    /// <summary>Rarity tier.</summary>
    public TrophyRarity Rarity { get; init; }
    /// <summary>Blob path under the trophy image container; empty when no image is set.</summary>
    public string ImageBlobName { get; init; } = string.Empty;
    /// <summary>Credits awarded for the trophy.</summary>
    public int Credits { get; init; }
    /// <summary>Trophy earn event timestamp.</summary>
    public DateTime EarnedAt { get; init; }
}
