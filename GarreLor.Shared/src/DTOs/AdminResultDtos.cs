/*
 * Immutable records that report the results of admin actions: batch comment deletion, story
 * visibility changes across versions, and a nullable AI-content preference.
 */
namespace GarreLor.Shared.DTOs;

public sealed record AdminCommentBatchDeleteResultDto(
    IReadOnlyList<AdminCommentDeleteResultDto> Results);

public sealed record AdminStoryVisibilityResultDto(
    int StoryId,
    int RootStoryId,
    string? Slug,
    int VersionsAffected,
    bool Changed,
    bool IsUnpublished);

public sealed record AiContentPreferenceDto(bool? HideAiContent);
