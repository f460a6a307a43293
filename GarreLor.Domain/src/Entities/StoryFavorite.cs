/*
 * Marks a story as a favorite of a user by pairing UserId with StoryId.
 */
namespace GarreLor.Domain.Entities;

public class StoryFavorite : BaseEntity
{
    public string UserId { get; set; } = string.Empty;

    public int StoryId { get; set; }
    public Story Story { get; set; }
}
