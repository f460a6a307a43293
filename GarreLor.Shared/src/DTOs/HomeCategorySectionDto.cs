namespace GarreLor.Shared.DTOs;

/// <summary>
/// Секція категорії на головній сторінці.
/// </summary>
public sealed record HomeCategorySectionDto(
    string Name,
    string Slug,
    IReadOnlyList<int> StoryIds
);
