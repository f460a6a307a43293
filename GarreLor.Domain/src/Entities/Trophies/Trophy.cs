/*
 * A trophy definition with a code, bilingual name and description, a category, a rarity, an image
 * blob, a credit reward and a mystery flag. Its award rule is a trigger type plus configuration
 * text, and it has a display order and a seed hash.
 */
namespace GarreLor.Domain.Entities.Trophies;

public class Trophy : BaseEntity
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string NameDe { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string DescriptionDe { get; set; } = string.Empty;
    public TrophyCategory Category { get; set; }
    public TrophyRarity Rarity { get; set; }
    public string ImageBlobName { get; set; } = string.Empty;
    /// <summary>
    /// The reward amount defined on the trophy; each UserTrophy stores its own CreditsAwarded.
    /// </summary>
    public int CreditReward { get; set; }
    public bool IsMystery { get; set; }
    public TrophyTriggerType TriggerType { get; set; }
    public string TriggerConfig { get; set; } = string.Empty;
    public int DisplayOrder { get; set; }
    public string SeedHash { get; set; }
}
