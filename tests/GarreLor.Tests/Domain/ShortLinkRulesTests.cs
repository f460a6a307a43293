/*
 * Covers short-link rules: validating destinations, checking vanity codes against a pattern and a
 * reserved list, inclusive expiry, and bounded random code allocation driven by an existence
 * callback.
 */
using GarreLor.Domain.ShortLinks;

namespace GarreLor.Tests.Domain;

public class ShortLinkRulesTests
{
    /// <summary>
    /// Input is trimmed first. Protocol-relative or backslash paths, control characters, foreign
    /// hosts, scheme-less hosts and blanks all return null. An own-host URL is returned with its
    /// case unchanged.
    /// </summary>
    [Theory]
    [InlineData("/stories/abc", "/stories/abc")]
    [InlineData("  /  ", "/")]
    [InlineData("https://WWW.GarreLor.com/x", "https://WWW.GarreLor.com/x")]
    [InlineData("//evil.example/x", null)]
    [InlineData("/\\evil.example", null)]
    [InlineData("/a\nb", null)]
    [InlineData("https://evil.example/x", null)]
    [InlineData("garrelor.com/x", null)]
    [InlineData("   ", null)]
    public void Destination_must_be_site_relative_or_an_own_host(string candidate, string? expected) =>
        Assert.Equal(expected, ShortLinkDestinationValidator.TryResolveSafeDestination(candidate));

    /// <summary>
    /// Both checks are combined here, so a false row may fail either the pattern or the reserved
    /// list.
    /// </summary>
    [Theory]
    [InlineData("API", false)]
    [InlineData("ads.txt", false)]
    [InlineData("my-story-1", true)]
    [InlineData("ab", false)]
    [InlineData("has_underscore", false)]
    public void Vanity_code_must_match_the_pattern_and_not_be_reserved(string code, bool usable) =>
        Assert.Equal(usable, ShortLinkVanityCode.IsValid(code) && !ShortLinkReservedCodes.IsReserved(code));

    [Fact]
    public void Expiry_is_inclusive_and_null_never_expires()
    {
        var now = new DateTime(2025, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        Assert.True(ShortLinkExpiry.IsExpired(now, now));
        Assert.False(ShortLinkExpiry.IsExpired(now.AddSeconds(1), now));
        Assert.False(ShortLinkExpiry.IsExpired((DateTime?)null, now));
    }

    [Fact]
    public async Task Allocation_retries_a_bounded_number_of_times()
    {
        var seen = new List<string>();
        var none = await ShortLinkCodeGenerator.TryAllocateUniqueAsync(
            (code, _) => { seen.Add(code); return Task.FromResult(true); }, CancellationToken.None);
        Assert.Null(none);
        Assert.Equal(ShortLinkCodeGenerator.MaxAttempts, seen.Count);
        Assert.All(seen, c => Assert.Matches("^[" + ShortLinkCodeGenerator.Alphabet + "]{6}$", c));

        var calls = 0;
        var code = await ShortLinkCodeGenerator.TryAllocateUniqueAsync(
            (_, _) => Task.FromResult(++calls < 3), CancellationToken.None);
        Assert.NotNull(code);
        Assert.Equal(3, calls);
    }
}
