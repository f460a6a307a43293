using GarreLor.Domain.Entities.Trophies;

namespace GarreLor.Shared.DTOs.Trophies;

/// <summary>
/// Projection of a single trophy for the trophy-case UI. The
/// <see cref="Earned"/> / <see cref="EarnedAt"/> pair describes whether and when
/// the caller earned the trophy, so unearned trophies can be listed too.
/// </summary>
public sealed record TrophyDto
{
    /// <summary>Unique string code (e.g. <c>first-tale</c>, <c>fire-and-storm</c>); the public identity exposed to clients.</summary>
    public required string Code { get; init; }
    /// <summary>English display name.</summary>
    public string Name { get; init; } = null!;
    /// <summary>German display name.</summary>
    public string NameDe { get; init; } = null!;
    /// <summary>English unlock-hint description.</summary>
    public string Description { get; init; } = null!;
    /// <summary>German unlock-hint description.</summary>
    public string DescriptionDe { get; init; } = null!;
    /// <summary>Category this trophy belongs to.</summary>
    public TrophyCategory Category { get; init; }
    /// <summary>Rarity tier.</summary>
    public TrophyRarity Rarity { get; init; }
    /// <summary>Credits awarded for earning this trophy.</summary>
    public int CreditReward { get; init; }
    /// <summary>When <c>true</c> the trophy is presented as a mystery until earned.</summary>
    public bool IsMystery { get; init; }
    /// <summary>Blob path under the trophy image container.</summary>
    public string ImageBlobName { get; init; } = null!;
    /// <summary>Display ordering within the trophy case gallery.</summary>
    public int DisplayOrder { get; init; }
    /// <summary>Whether the caller has earned this trophy.</summary>
    public bool Earned { get; init; }
    /// <summary>Timestamp of the trophy earn event; null when not earned.</summary>
    public DateTime? EarnedAt { get; init; }
    /// <summary>Optional credits amount for this trophy.</summary>
    public int? Credits { get; init; }
}
