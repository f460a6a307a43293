/*
 * One author's rating of one story, stored as a byte value, along with a count of changes and a
 * seeded flag.
 */
namespace GarreLor.Domain.Entities;

public class StoryRating : BaseEntity
{
    public int StoryId { get; set; }
    public Story Story { get; set; }

    public int AuthorId { get; set; }
    public Author Author { get; set; }

    /// <summary>
    /// A byte, so it holds values from 0 to 255; no narrower range is enforced here.
    /// </summary>
    public byte Value { get; set; }

    public int ChangeCount { get; set; }

    public bool IsSeeded { get; set; }
}
