/*
 * Decides whether an HTTP request is a POST to one of a fixed list of route templates. A request
 * is reduced to its path, then compared segment by segment against each template. A braced segment
 * matches any single value, and literal segments compare case-insensitively. Query strings and
 * fragments are cut off before matching.
 */
namespace GarreLor.App.Shared.Services;

/// <summary>
/// Single source of truth for which POST endpoints must not be retried transparently.
/// </summary>
public static class NonRetryablePostRoutes
{
    public static IReadOnlyList<string> Templates { get; } =
    [
        "api/stories/drafts/{draftId}/publish",
        "api/stories/{storyId}/chapters/{chapterId}/release",
        "api/audio/enable/{storyId}",
        "api/audio/regenerate/{storyId}",
        "api/audio/enable-my-voice/{storyId}",
        "api/audio/enable-shared-voice/{storyId}",
        "api/audio/versions/{storyId}",
        "api/personal-narration/{storyId}",
        "api/audio/instalments/{storyId}/narrate",
    ];

    public static bool Matches(System.Net.Http.HttpRequestMessage request)
    {
        System.ArgumentNullException.ThrowIfNull(request);
        var uri = request.RequestUri;
        if (uri is null)
        {
            return false;
        }

        // Relative URIs keep their original text; PathOnly later strips any query or fragment from
        // it.
        var path = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
        return Matches(request.Method, path);
    }

    public static bool Matches(System.Net.Http.HttpMethod method, string path)
    {
        if (method != System.Net.Http.HttpMethod.Post)
        {
            return false;
        }
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        foreach (var template in Templates)
        {
            if (MatchesTemplate(template, path))
            {
                return true;
            }
        }
        return false;
    }

    public static bool MatchesTemplate(string template, string path)
    {
        System.ArgumentNullException.ThrowIfNull(template);
        System.ArgumentNullException.ThrowIfNull(path);

        var templateSegments = template.Split('/', System.StringSplitOptions.RemoveEmptyEntries);
        var pathSegments = PathOnly(path).Split('/', System.StringSplitOptions.RemoveEmptyEntries);
        // Segment counts must agree, so api/audio/enable/42/extra fails the enable template; empty
        // segments from doubled or trailing slashes are dropped first.
        if (templateSegments.Length != pathSegments.Length)
        {
            return false;
        }

        for (var i = 0; i < templateSegments.Length; i++)
        {
            var segment = templateSegments[i];
            // A placeholder such as {storyId} accepts any one segment, e.g. path
            // api/audio/regenerate/abc matches api/audio/regenerate/{storyId}.
            if (segment.StartsWith('{') && segment.EndsWith('}'))
            {
                continue;
            }
            if (!string.Equals(segment, pathSegments[i], System.StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }
        return true;
    }

    private static string PathOnly(string path)
    {
        // Only absolute http or https strings are parsed as URIs; anything else, including a
        // relative path, is cut at the first ? or #.
        if (System.Uri.TryCreate(path, System.UriKind.Absolute, out var abs) && abs.Scheme.StartsWith("http", System.StringComparison.OrdinalIgnoreCase))
        {
            return abs.AbsolutePath;
        }
        var q = path.IndexOfAny(new[] { '?', '#' });
        return q >= 0 ? path[..q] : path;
    }
}
