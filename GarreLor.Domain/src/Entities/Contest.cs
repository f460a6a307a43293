namespace GarreLor.Domain.Entities;

/// <summary>A writing contest.</summary>
public class Contest : BaseEntity
{
}
