/*
 * A numeric score that links a user to a category by id.
 */
namespace GarreLor.Domain.Entities;

public class UserCategoryAffinity : BaseEntity
{
    public string UserId { get; set; } = string.Empty;

    public int CategoryId { get; set; }

    public double Score { get; set; }
}
