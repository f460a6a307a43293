/*
 * Immutable record for one comment: IDs, author details, text, date, likes and status flags, with
 * optional trailing defaults.
 */
namespace GarreLor.Shared.DTOs;

public record CommentDto(
    int Id,
    int StoryId,
    string AuthorName,
    string AvatarUrl,
    string Text,
    DateTime Date,
    int Likes,
    int? ParentCommentId = null,
    bool IsStoryAuthor = false,
    bool IsStaff = false,
    int AuthorId = 0,
    bool IsEdited = false,
    bool IsDeleted = false,
    bool IsLikedByMe = false
)
{
    /// <summary>
    /// Init-only and outside the constructor, so set through an object initializer or a with
    /// expression.
    /// </summary>
    public bool IsReportDisabled { get; init; }
    public bool IsPendingReview { get; init; }
}
