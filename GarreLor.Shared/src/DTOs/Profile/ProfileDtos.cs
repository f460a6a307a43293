using GarreLor.Domain.Entities;
using GarreLor.Shared.Profile;

namespace GarreLor.Shared.DTOs.Profile;

// ----- Highlights -----

public sealed record ProfileHighlightDto(
    int StoryId,
    string Title,
    string Slug,
    string CoverUrl,
    string AuthorName,
    bool IsAiGenerated = false);

// ----- Social links -----

public sealed record ProfileSocialLinkDto(
    SocialPlatform Platform,
    string Value);

// ----- Bulk highlight update -----

public sealed record SetProfileHighlightsRequestDto(
    int[] StoryIds);

// ----- Details update -----

public sealed record UpdateProfileDetailsDto(
    string? Headline,
    string? Pronouns,
    string? AboutMe,
    string? WebsiteUrl,
    string? SpokenLanguages,
    IReadOnlyList<ProfileSocialLinkDto> SocialLinks,
    IReadOnlyList<int> FavoriteAuthorIds,
    IReadOnlyList<int> FavoritePseudonymIds,
    string FollowingListVisibility,
    IReadOnlyDictionary<string, ProfileFieldVisibility> Visibility);

// ----- Cover upload response -----

public sealed record UploadProfileCoverResponseDto(
    string CoverImageUrl);
