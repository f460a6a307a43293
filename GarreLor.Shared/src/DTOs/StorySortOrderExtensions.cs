namespace GarreLor.Shared.DTOs;

/// <summary>
/// Wire-format helpers for <see cref="StorySortOrder"/>. Keeps the transport shape
/// (query-string strings) in one place so the client and the api agree without
/// having to spelunk every call-site.
/// </summary>
public static class StorySortOrderExtensions
{
    /// <summary>
    /// Parses a raw query-string value into a <see cref="StorySortOrder"/>. Accepts
    /// the canonical <c>new</c>/<c>trending</c>/<c>top-rated</c>/<c>complete</c>, a few
    /// obvious aliases (<c>newest</c>, <c>toprated</c>, <c>top</c>), and case-insensitive
    /// matching. Unknown or empty values fall back to <see cref="StorySortOrder.Newest"/>
    /// so a bad URL can never crash the page.
    /// </summary>
    public static StorySortOrder ParseOrDefault(string? wireValue) =>
        string.IsNullOrWhiteSpace(wireValue)
            ? StorySortOrder.Newest
            : wireValue.Trim().ToLowerInvariant() switch
            {
                "new" or "newest"                     => StorySortOrder.Newest,
                "trending"                            => StorySortOrder.Trending,
                "top" or "toprated" or "top-rated"    => StorySortOrder.TopRated,
                "complete" or "completed"             => StorySortOrder.Complete,
                _                                     => StorySortOrder.Newest,
            };

    /// <summary>Serializes a <see cref="StorySortOrder"/> to the kebab-case query-string value.</summary>
    public static string ToWireValue(this StorySortOrder order) =>
        order switch
        {
            StorySortOrder.Newest   => "new",
            StorySortOrder.Trending => "trending",
            StorySortOrder.TopRated => "top-rated",
            StorySortOrder.Complete => "complete",
            _                       => "new",
        };
}
