namespace GarreLor.Domain.Entities.Trophies;

/// <summary>
/// Trophy rarity tier.
/// </summary>
public enum TrophyRarity
{
    /// <summary>
    /// Numbers rise with rarity from Common to Legendary; Special follows Legendary.
    /// </summary>
    Common = 0,
    Uncommon = 1,
    Rare = 2,
    Epic = 3,
    Legendary = 4,
    Special = 5,
}
