using System.Collections.Generic;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Official brand profiles on social networks, used to tell official
/// accounts from impostors. Bluesky has one handle per language
/// (German + English).
/// </summary>
public static class OfficialSocialProfiles
{
    /// <summary>
    /// The German and English Bluesky handles are separate profiles; both count as official.
    /// </summary>
    public const string BlueskyGerman = "https://bsky.app/profile/garrelor-de.bsky.social";
    public const string BlueskyEnglish = "https://bsky.app/profile/garrelor.bsky.social";
    public const string Instagram = "https://www.instagram.com/alletor.story/";
    public const string TikTok = "https://www.tiktok.com/@garrelor";
    public const string YouTube = "https://www.youtube.com/@garrelor";
    public const string Facebook = "https://www.facebook.com/garrelor";
    public const string LinkedIn = "https://www.linkedin.com/company/garrelor";

    /// <summary>Every known official profile URL (both language handles).</summary>
    public static readonly IReadOnlyList<string> All =
    [
        BlueskyGerman, BlueskyEnglish, Instagram, TikTok, YouTube, Facebook, LinkedIn
    ];
}
