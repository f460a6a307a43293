/*
 * One chapter paragraph comment with author details, likes, reply link, edit/delete flags and
 * optional quote.
 */
namespace GarreLor.Shared.DTOs;

public record PageCommentDto(
    int Id,
    int ChapterId,
    string ParagraphId,
    string AuthorName,
    string? AvatarUrl,
    string Text,
    DateTime CreatedAt,
    int Likes,
    int? ParentPageCommentId,
    bool IsStoryAuthor,
    bool IsStaff,
    int AuthorId,
    bool IsEdited,
    bool IsDeleted,
    bool IsLikedByMe = false,
    string? QuoteText = null,
    int? QuoteStartOffset = null,
    int? QuoteEndOffset = null)
{
    /// <summary>
    /// Lies outside the positional parameters, so it can be set only through an object initializer
    /// and defaults to false.
    /// </summary>
    public bool IsReportDisabled { get; init; }
}
