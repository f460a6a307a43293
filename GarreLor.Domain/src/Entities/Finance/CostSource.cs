namespace GarreLor.Domain.Entities.Finance;

/// <summary>Where a cost entry came from.</summary>
public enum CostSource
{
}
