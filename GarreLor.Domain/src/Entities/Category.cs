namespace GarreLor.Domain.Entities;

/// <summary>A story category.</summary>
public class Category : BaseEntity
{
}
