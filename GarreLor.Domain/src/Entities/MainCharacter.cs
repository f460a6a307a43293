/*
 * A story's main character with optional description; EstimatedAge is kept as text rather than a
 * number.
 */
namespace GarreLor.Domain.Entities;

public class MainCharacter : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? EstimatedAge { get; set; }

    public int StoryId { get; set; }
    public Story Story { get; set; } = null!;
}
