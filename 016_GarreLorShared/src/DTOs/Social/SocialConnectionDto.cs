namespace GarreLor.Shared.DTOs.Social;

/// <summary>
/// One social-posting connection (network + locale) as the admin screen lists it. Status is the
/// connection status name, e.g. "Connected" or "Error".
/// </summary>
public sealed record SocialConnectionDto(
    int Id,
    string Network,
    string Locale,
    string Status,
    bool Active,
    bool ExtraStoriesEnabled,
    string? AccountName,
    string? LastErrorMessage);

/// <summary>Where the admin's browser goes to start the network's OAuth consent.</summary>
public sealed record SocialOAuthStartDto(string RedirectUrl);

/// <summary>Result of an admin "post now": Success, or the failure's message.</summary>
public sealed record SocialPostNowResultDto(bool Success, string? ErrorMessage);

/// <summary>One row of the social-post audit trail. Status is the post status name.</summary>
public sealed record SocialPostDto(
    int Id,
    string Network,
    string Locale,
    string Status,
    int StoryId,
    string? StoryTitle,
    string? StorySlug,
    string? ExternalPostId,
    string? ErrorMessage,
    DateTime PostedUtc);
