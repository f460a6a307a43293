namespace GarreLor.App.Shared.Services;

/// <summary>
/// Absolute public URLs of the site's pages, for sharing, canonical links, Open Graph and
/// schema.org documents.
/// </summary>
public interface IShareUrlService
{
    /// <summary>The site's base URL, ending in "/".</summary>
    string BaseUrl { get; }
    string HomeUrl { get; }
    string DefaultOgImageUrl { get; }
    string BuildAbsoluteUrl(string path);
    string BuildStoryUrl(string slug);
    string BuildStoryReadUrl(string slug, int page);
    string BuildAuthorUrl(string slug);
    string BuildCategoryUrl(string? level0Slug, string? level1Slug, string? level2Slug, string? level3Slug, int page = 1);
    string ResolveCoverImageUrl(string? imageUrl);
}
