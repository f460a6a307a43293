namespace GarreLor.Domain.Entities;

/// <summary>A reader comment on a story.</summary>
public class Comment : BaseEntity
{
}
