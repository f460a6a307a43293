namespace GarreLor.Shared.DTOs;

/// <summary>
/// A story category exposed to the frontend admin.
/// </summary>
public record CategoryDto(
    int Id,
    string Name,
    string Slug,
    string? Description,
    int StoryCount,
    int? ParentCategoryId = null,
    int DisplayOrder = 0,
    string? NameDe = null,
    string? DescriptionDe = null,
    int? RecommendedMinAge = null)
{
    /// <summary>
    /// Count of stories in this category that the consumer list may show. Null means
    /// "not populated"; consumers fall back to <see cref="StoryCount"/>.
    /// </summary>
    public int? DiscoverableStoryCount { get; init; }

    /// <summary>
    /// The imported-only subset of <see cref="DiscoverableStoryCount"/>. Null means "not populated".
    /// </summary>
    public int? DiscoverableImportedStoryCount { get; init; }

    /// <summary>English subset of <see cref="DiscoverableStoryCount"/>. Null = not populated.</summary>
    public int? DiscoverableStoryCountEn { get; init; }

    /// <summary>German subset of <see cref="DiscoverableStoryCount"/>. Null = not populated.</summary>
    public int? DiscoverableStoryCountDe { get; init; }

    /// <summary>True when the English pool is thin.</summary>
    public bool IsThinInEnglish { get; init; }

    /// <summary>True when the German pool is thin.</summary>
    public bool IsThinInGerman { get; init; }

    /// <summary>Which flag applies for the requested filter; German for any de-prefixed language tag, otherwise English.</summary>
    public bool IsThinIn(string? language) =>
        language is not null && language.StartsWith("de", StringComparison.OrdinalIgnoreCase)
            ? IsThinInGerman
            : IsThinInEnglish;
}

/// <summary>
/// Name and description fall back independently: a blank or whitespace-only German value gives the
/// English one, so a German name can appear beside an English description. The English description
/// may itself be null.
/// </summary>
public static class CategoryDtoExtensions
{
    /// <summary>Display name for the active interface language: the German name when <paramref name="language"/> is de* and it is set, otherwise the English name.</summary>
    public static string DisplayName(this CategoryDto category, string language) =>
        IsGerman(language) && !string.IsNullOrWhiteSpace(category.NameDe)
            ? category.NameDe!
            : category.Name;

    /// <summary>Display description for the active interface language, with the same fallback as <see cref="DisplayName"/>.</summary>
    public static string? DisplayDescription(this CategoryDto category, string language) =>
        IsGerman(language) && !string.IsNullOrWhiteSpace(category.DescriptionDe)
            ? category.DescriptionDe!
            : category.Description;

    /// <summary>
    /// Only "de" or a "de-" tag counts, so "deu" or "de_AT" gets English text, though IsThinIn
    /// would report the German flag for them. The language must not be null; Equals is called on it
    /// directly.
    /// </summary>
    private static bool IsGerman(string language) =>
        language.Equals("de", StringComparison.OrdinalIgnoreCase) || language.StartsWith("de-", StringComparison.OrdinalIgnoreCase);
}
