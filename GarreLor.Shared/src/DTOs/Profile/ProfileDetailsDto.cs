/*
 * Bundles a profile's display data into one immutable record, with nullable optional fields,
 * read-only lists and a per-field visibility map keyed by string.
 */
using GarreLor.Shared.Profile;

namespace GarreLor.Shared.DTOs.Profile;

/// <summary>
/// Only the last parameter has a default, so callers may omit it and get null.
/// </summary>
public sealed record ProfileDetailsDto(
    string? CoverImageUrl,
    string Headline,
    string? Pronouns,
    string? AboutMe,
    string? WebsiteUrl,
    IReadOnlyList<ProfileSocialLinkDto> SocialLinks,
    string? SpokenLanguages,
    string? Location,
    int? Age,
    string? Gender,
    string? Relationship,
    IReadOnlyList<string> Interests,
    IReadOnlyList<ProfileFavoriteAuthorItemDto> FavoriteAuthors,
    bool FollowingVisible,
    bool HighlightsVisible,
    IReadOnlyDictionary<string, ProfileFieldVisibility> OwnerVisibility,
    string? FollowingListVisibilitySetting = null);
