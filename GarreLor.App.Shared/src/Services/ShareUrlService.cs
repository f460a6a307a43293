namespace GarreLor.App.Shared.Services;

/// <summary>
/// Builds the public URLs under one base URL. Without a configured base the public site
/// (beside the api.garrelor.com API) is used.
/// </summary>
public sealed class ShareUrlService : IShareUrlService
{
    public const string DefaultBaseUrl = "https://garrelor.com/";

    private const string DefaultOgImagePath = "_content/GarreLor.App.Shared/images/logo.svg";

    public ShareUrlService(string? baseUrl)
    {
        BaseUrl = string.IsNullOrWhiteSpace(baseUrl) ? DefaultBaseUrl : baseUrl.TrimEnd('/') + "/";
    }

    public string BaseUrl { get; }

    public string HomeUrl => BaseUrl;

    public string DefaultOgImageUrl => BuildAbsoluteUrl(DefaultOgImagePath);

    /// <summary>"/about" and "about" both give "{base}about"; an absolute URL is returned as it is.</summary>
    public string BuildAbsoluteUrl(string path)
    {
        if (Uri.TryCreate(path, UriKind.Absolute, out var absolute) && absolute.Scheme is "http" or "https")
            return path;
        return BaseUrl + path.TrimStart('/');
    }

    public string BuildStoryUrl(string slug) => BuildAbsoluteUrl("/stories/" + Uri.EscapeDataString(slug));

    public string BuildStoryReadUrl(string slug, int page) =>
        BuildAbsoluteUrl($"/stories/{Uri.EscapeDataString(slug)}/read/{page}");

    public string BuildAuthorUrl(string slug) => BuildAbsoluteUrl("/authors/" + Uri.EscapeDataString(slug));

    /// <summary>
    /// "/category/{l0}/{l1}/..." down to the deepest level given, with "/page/{n}" from page 2 on,
    /// matching the category page's routes.
    /// </summary>
    public string BuildCategoryUrl(string? level0Slug, string? level1Slug, string? level2Slug, string? level3Slug, int page = 1)
    {
        var path = "/category";
        foreach (var slug in new[] { level0Slug, level1Slug, level2Slug, level3Slug })
        {
            if (string.IsNullOrWhiteSpace(slug)) break;
            path += "/" + Uri.EscapeDataString(slug);
        }
        if (page > 1) path += $"/page/{page}";
        return BuildAbsoluteUrl(path);
    }

    /// <summary>A cover stored as a relative path is made absolute; no cover gives the default image.</summary>
    public string ResolveCoverImageUrl(string? imageUrl) =>
        string.IsNullOrWhiteSpace(imageUrl) ? DefaultOgImageUrl : BuildAbsoluteUrl(imageUrl);
}
