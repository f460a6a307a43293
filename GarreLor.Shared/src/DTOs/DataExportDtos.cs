/*
 * Immutable records grouping one user's account security state, profile links, highlighted
 * stories, favorite authors and reader customizations, with each block holding read-only lists.
 */
namespace GarreLor.Shared.DTOs;

/// <summary>
/// FirstEnrolledUtc is nullable, so a block can carry no enrollment time.
/// </summary>
public sealed record PersonalDataAccountSecurityBlockDto(
    bool TwoFactorEnabled,
    IReadOnlyList<string> EnrolledMethodTypes,
    DateTime? FirstEnrolledUtc);

public sealed record PersonalDataProfileEnrichmentBlockDto(
    IReadOnlyList<PersonalDataProfileSocialLinkDto> SocialLinks,
    IReadOnlyList<PersonalDataProfileHighlightedStoryDto> HighlightedStories,
    IReadOnlyList<PersonalDataProfileFavoriteAuthorDto> FavoriteAuthors);

public sealed record PersonalDataProfileSocialLinkDto(string Platform, string Value);

public sealed record PersonalDataProfileHighlightedStoryDto(int StoryId, string StoryTitle);

/// <summary>
/// Every id and name here is nullable, so any of the four may be absent.
/// </summary>
public sealed record PersonalDataProfileFavoriteAuthorDto(
    int? FavoriteAuthorId,
    string? FavoriteAuthorName,
    int? FavoritePseudonymId,
    string? FavoritePseudonymName);

public sealed record PersonalDataReaderCustomizationBlockDto(
    IReadOnlyList<PersonalDataReaderCustomizationDto> Customizations);
