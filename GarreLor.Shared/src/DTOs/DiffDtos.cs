/*
 * Immutable records describe a comparison between two versions of a story, nesting per-line
 * results inside per-chapter results inside one story-level result.
 */
namespace GarreLor.Shared.DTOs;

public record DiffLineDto(
    DiffLineType Type,
    string LeftText,
    string RightText,
    int? LeftLineNumber,
    int? RightLineNumber);

/// <summary>
/// Either chapter id may be null, so a chapter entry can lack a match on one side.
/// </summary>
public record ChapterDiffDto(
    int OrderIndex,
    string LeftTitle,
    string RightTitle,
    int? LeftChapterId,
    int? RightChapterId,
    IReadOnlyList<DiffLineDto> Lines);

public record StoryDiffDto(
    string Slug,
    int FromVersion,
    int ToVersion,
    string FromTitle,
    string ToTitle,
    IReadOnlyList<ChapterDiffDto> Chapters);
