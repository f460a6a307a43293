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

/// <summary>
/// Result of an admin "post now": Accepted when the post was queued (with its id when known),
/// otherwise the error code and message.
/// </summary>
public sealed record SocialPostNowResultDto(bool Accepted, int? PostId, string? ErrorCode, string? Message);

/// <summary>Bluesky sign-in for a connection: the handle and an app password.</summary>
public sealed class ConnectBlueskyRequest
{
    public string Identifier { get; set; } = string.Empty;
    public string AppPassword { get; set; } = string.Empty;
}

public sealed class SetConnectionActiveRequest
{
    public bool Active { get; set; }
}

public sealed class SetConnectionExtraStoriesRequest
{
    public bool Enabled { get; set; }
}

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
