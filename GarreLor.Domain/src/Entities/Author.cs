namespace GarreLor.Domain.Entities;

/// <summary>An author account; stories, ratings, comments and tickets point at it.</summary>
public class Author : BaseEntity
{
}
