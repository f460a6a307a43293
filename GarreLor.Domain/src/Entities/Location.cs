/*
 * A named place with an optional description, belonging to the story given by StoryId.
 */
namespace GarreLor.Domain.Entities;

public class Location : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }

    public int StoryId { get; set; }
    public Story Story { get; set; } = null!;
}
