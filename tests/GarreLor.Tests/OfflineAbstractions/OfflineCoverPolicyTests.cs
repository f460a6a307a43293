/*
 * Tests the offline cover policy: whether to cache a cover URL, when a remote cover counts as
 * unreachable, and how leading bytes pick a content type.
 */
using GarreLor.Offline.Abstractions;

namespace GarreLor.Tests.OfflineAbstractions;

public class OfflineCoverPolicyTests
{
    /// <summary>
    /// Only the exact-case bundled prefix, with or without a leading slash, is skipped; an
    /// upper-case variant is cached.
    /// </summary>
    [Theory]
    [InlineData(null, false)]
    [InlineData("  ", false)]
    [InlineData("_content/GarreLor.App.Shared/images/offline/a.png", false)]
    [InlineData("/_content/GarreLor.App.Shared/images/offline/a.png", false)]
    [InlineData("/_CONTENT/GarreLor.App.Shared/images/offline/a.png", true)]
    [InlineData("https://cdn.example/covers/7.jpg", true)]
    public void ShouldCache_skips_empty_and_bundled_covers(string? url, bool expected) =>
        Assert.Equal(expected, OfflineCoverPolicy.ShouldCache(url));

    /// <summary>
    /// A missing URL is always unreachable. A remote cover is unreachable only when it was served
    /// from cache, and a bundled cover never is.
    /// </summary>
    [Theory]
    [InlineData(null, false, true)]
    [InlineData("https://cdn.example/c.png", false, false)]
    [InlineData("https://cdn.example/c.png", true, true)]
    [InlineData("_content/GarreLor.App.Shared/images/offline/c.png", true, false)]
    public void IsRemoteCoverUnreachable_for_missing_or_cached_remote_covers(
        string? url, bool servedFromCache, bool expected) =>
        Assert.Equal(expected, OfflineCoverPolicy.IsRemoteCoverUnreachable(url, servedFromCache));

    [Theory]
    [InlineData("89504E470D0A1A0A00", "image/png")]
    [InlineData("FFD8FFE0", "image/jpeg")]
    [InlineData("474946383961", "image/gif")]
    [InlineData("524946460000000057454250", "image/webp")]
    [InlineData("5249464600000000574542", "image/png")]          // RIFF too short for WEBP
    [InlineData("EFBBBF200D0A3C73766720", "image/svg+xml")]      // BOM + whitespace + "<svg "
    [InlineData("3C3F786D6C", "image/svg+xml")]                  // "<?xml"
    [InlineData("3C535647", "image/svg+xml")]                    // "<SVG"
    [InlineData("0C3C737667", "image/png")]                      // form feed before "<svg"
    [InlineData("", "image/png")]
    public void ContentTypeFor_sniffs_leading_bytes(string hex, string expected) =>
        Assert.Equal(expected, OfflineCoverPolicy.ContentTypeFor(Convert.FromHexString(hex)));
}
