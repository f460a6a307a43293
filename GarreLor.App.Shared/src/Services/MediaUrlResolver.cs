namespace GarreLor.App.Shared.Services;

/// <summary>
/// Resolves DB-stored media URL paths (e.g. <c>/media/book/…/cover.jpg</c>) to
/// an absolute URL on the API origin.
/// </summary>
/// <remarks>
/// <para>
/// The API serves story images and audio under <c>/api/{path}</c>. With the Web
/// and Api hosts on separate origins the front end cannot rely on a same-origin
/// <c>/media/…</c> URL resolving, so the DB value's <c>/media/</c> prefix is
/// swapped for <c>{apiBase}/api/</c>.
/// </para>
/// <para>
/// The API base is configured once at host startup via <see cref="Configure"/>.
/// Until it is configured, <see cref="Resolve"/> returns the stored path unchanged.
/// </para>
/// </remarks>
public static class MediaUrlResolver
{
    private const string MediaPrefix = "/media/";

    /// <summary>
    /// API base URL for media resolution, trimmed and without a trailing slash;
    /// <c>null</c> when not configured.
    /// </summary>
    private static string? s_apiBase;

    /// <summary>
    /// Installs the configured API base URL.
    /// </summary>
    public static void Configure(string? apiBaseUrl)
    {
        s_apiBase = string.IsNullOrWhiteSpace(apiBaseUrl)
            ? null
            : apiBaseUrl.Trim().TrimEnd('/');
    }

    /// <summary>
    /// Converts a DB-stored media URL path into an absolute URL on the configured
    /// API base. Returns the input unchanged when no base is configured.
    /// </summary>
    public static string Resolve(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            // Null becomes an empty string, while whitespace input is returned unchanged.
            return url ?? string.Empty;
        }

        // The field is read once into a local, so a Configure call running at the same time cannot
        // change the base between the check and its use.
        var apiBase = s_apiBase;
        return string.IsNullOrEmpty(apiBase) ? url : ToApiUrl(url, apiBase);
    }

    /// <summary>
    /// Converts a DB-stored media URL path into an absolute URL for <paramref name="apiBase"/>.
    /// </summary>
    /// <param name="apiBase">
    /// The API host origin the media path is swapped onto (the <c>/media/</c> prefix
    /// becomes <c>/api/</c>).
    /// </param>
    /// <remarks>Public for testability.</remarks>
    public static string ToApiUrl(string? url, string apiBase)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return url ?? string.Empty;
        }

        // URLs that are already absolute are passed through untouched.
        if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return url;
        }

        // Matching is case-sensitive, so "/Media/x" is not rewritten.
        if (url.StartsWith(MediaPrefix, StringComparison.Ordinal))
        {
            var relativePath = url["/media/".Length..];
            return apiBase.TrimEnd('/') + "/api/" + relativePath;
        }

        return url;
    }
}
