namespace GarreLor.Domain.Entities;

/// <summary>A tag attached to stories.</summary>
public class Tag : BaseEntity
{
}
