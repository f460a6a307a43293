namespace GarreLor.Domain.Entities;

/// <summary>Platform a promo campaign applies to.</summary>
public enum PromoCampaignPlatform
{
}
