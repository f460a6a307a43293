/*
 * Lists one story version's number, latest flag, publish time, chapter count and rating figures.
 */
namespace GarreLor.Shared.DTOs;

public record StoryVersionSummaryDto(
    int Id,
    string Slug,
    string Title,
    int Version,
    bool IsLatestVersion,
    DateTime PublishedDate,
    int ChapterCount,
    double Rating,
    int ReviewCount);
