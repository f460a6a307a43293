namespace GarreLor.Domain.Entities;

/// <summary>Result of a cover upgrade attempt.</summary>
public enum CoverUpgradeOutcome
{
}
