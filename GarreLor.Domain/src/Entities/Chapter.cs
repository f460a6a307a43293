namespace GarreLor.Domain.Entities;

/// <summary>One chapter of a story.</summary>
public class Chapter : BaseEntity
{
}
