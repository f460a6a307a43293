namespace GarreLor.App.Shared.Services;

/// <summary>Maps the API's chapter-audio URLs onto absolute URLs the audio player can load.</summary>
/// <remarks>
/// <para>Absolute <c>http://</c>, <c>https://</c> and <c>file://</c> URLs pass through unchanged.
/// The media path <c>/media/audio/{storyId}/{chapterId}.mp3?v=N</c> is rewritten onto the API's
/// chapter-audio route <c>{apiBase}/api/stories/{storyId}/audio/chapter/{chapterId}?v=N</c>; any
/// other relative path is prefixed with the API base.</para>
/// <para>A locally cached file, when given, takes precedence and is returned as a <c>file://</c> URI.</para>
/// </remarks>
public static class AudioTrackUrlMapper
{
    /// <summary>Like <see cref="Resolve(string,string)"/>, but a non-empty
    /// <paramref name="localFilePath"/> (an offline cache file) wins and is returned as its
    /// <c>file://</c> URI. An empty or null path falls back to the regular mapping.</summary>
    public static string Resolve(string relativeOrAbsolute, string apiBase, string? localFilePath)
    {
        // new Uri throws on a relative local path, so callers must pass an absolute file path.
        if (!string.IsNullOrEmpty(localFilePath))
            return new Uri(localFilePath).AbsoluteUri;

        return Resolve(relativeOrAbsolute, apiBase);
    }

    private const string MediaPrefix = "/media/audio/";

    /// <summary>Resolves <paramref name="relativeOrAbsolute"/> against <paramref name="apiBase"/>:
    /// absolute http/https/file URLs are returned as they are, <c>/media/audio/…</c> paths are mapped
    /// onto the API's chapter-audio route, everything else is prefixed with the API base.</summary>
    public static string Resolve(string relativeOrAbsolute, string apiBase)
    {
        if (relativeOrAbsolute.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            relativeOrAbsolute.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
            relativeOrAbsolute.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            return relativeOrAbsolute;
        
        if (relativeOrAbsolute.StartsWith(MediaPrefix, StringComparison.Ordinal))
        {
            // For "/media/audio/12/345.mp3?v=3" rest is "12/345.mp3?v=3", giving
            // ".../api/stories/12/audio/chapter/345?v=3".
            var rest = relativeOrAbsolute[MediaPrefix.Length..]; // "{storyId}/{chapterId}.mp3?v=N"
            var slash = rest.IndexOf('/');
            // A slash at index 0 or none at all means no story id, so the path falls through to
            // plain prefixing.
            if (slash > 0)
            {
                var storyId = rest[..slash];
                var afterStory = rest[(slash + 1)..];
                var query = afterStory.IndexOf('?');
                var queryPart = query >= 0 ? afterStory[query..] : string.Empty;
                var fileName = query >= 0 ? afterStory[..query] : afterStory;
                // Only the text before the first dot is kept, so "345.v2.mp3" becomes chapter
                // "345".
                var dot = fileName.IndexOf('.');
                var chapterId = dot > 0 ? fileName[..dot] : fileName;
                return $"{apiBase}/api/stories/{storyId}/audio/chapter/{chapterId}{queryPart}";
            }
        }
        // Any other relative path is resolved against the API base unchanged.
        return apiBase + relativeOrAbsolute;
    }
}
