/*
 * Immutable record of one story comment, with an optional parent comment id.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataCommentDto(int Id,
    int StoryId,
    int? ParentCommentId,
    string Text,
    bool IsDeleted,
    DateTime CreatedAt);
