namespace GarreLor.Domain.Entities.Finance;

/// <summary>How a cost or revenue figure was obtained.</summary>
public enum CostProvenance
{
}
