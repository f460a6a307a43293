namespace GarreLor.Domain.Entities;

/// <summary>A generated cover offered for a story.</summary>
public class StoryCoverCandidate : BaseEntity
{
}
