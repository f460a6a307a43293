namespace GarreLor.Shared.DTOs;

/// <summary>
/// POST /api/comments body. <c>ParentCommentId == null</c> creates a top-level
/// comment; otherwise the new comment is a reply under the given parent,
/// which must belong to the same story.
/// </summary>
public record CreateCommentDto(string Text, int? ParentCommentId = null);
