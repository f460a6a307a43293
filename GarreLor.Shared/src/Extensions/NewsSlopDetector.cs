using System.Text.RegularExpressions;

namespace GarreLor.Shared.Extensions;

/// <summary>
/// YouTube link handling for rendered AI and news text: finds a video's id in any of its URL forms
/// and builds the watch and embed URLs from it.
/// </summary>
public static class NewsSlopDetector
{
    /// <summary>Watch page of a video; <c>{id}</c> is replaced by the video id.</summary>
    public const string YouTubeWatchUrlTemplate = "https://www.youtube.com/watch?v={id}";

    /// <summary>Privacy-enhanced embed of a video; <c>{id}</c> is replaced by the video id.</summary>
    public const string YouTubeEmbedTemplate = "https://www.youtube-nocookie.com/embed/{id}";

    private static readonly Regex s_youTubeId = new(
        @"(?:youtube\.com/(?:watch\?(?:[^#\s]*&)?v=|shorts/|embed/)|youtu\.be/)(?<id>[A-Za-z0-9_-]{11})",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// Finds the 11-character video id in a youtube.com watch/shorts/embed URL or a youtu.be
    /// short link; <paramref name="id"/> is empty when there is none.
    /// </summary>
    public static bool ExtractYouTubeId(string? url, out string id)
    {
        var match = string.IsNullOrEmpty(url) ? Match.Empty : s_youTubeId.Match(url);
        id = match.Success ? match.Groups["id"].Value : string.Empty;
        return match.Success;
    }
}
