namespace GarreLor.Domain.Entities;

/// <summary>Platform of a social link on an author's public profile.</summary>
public enum SocialPlatform
{
    Twitter,
    Instagram,
    Facebook,
    TikTok,
    YouTube,
    Bluesky,
    LinkedIn,
    Other,
}
