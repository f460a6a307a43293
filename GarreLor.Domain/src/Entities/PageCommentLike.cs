/*
 * One like record linking the liking author to the liked page comment by their ids.
 */
namespace GarreLor.Domain.Entities;

public class PageCommentLike : BaseEntity
{
    public int PageCommentId { get; set; }
    public PageComment PageComment { get; set; } = null!;

    public int AuthorId { get; set; }
    public Author Author { get; set; } = null!;
}
