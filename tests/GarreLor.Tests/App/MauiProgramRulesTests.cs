/*
 * Checks three MauiProgram helpers that vet startup configuration: spotting an unset Auth0 value,
 * defaulting the API base URL, and spotting a loopback API host.
 */
using GarreLor.App;

namespace GarreLor.Tests.App;

public sealed class MauiProgramRulesTests
{
    /// <summary>
    /// Whitespace-only counts as blank, but "-" and "__UNSET__" are placeholders only as exact
    /// strings, so " - " is kept as a real value.
    /// </summary>
    [Theory]
    [InlineData(null, true)]
    [InlineData("", true)]
    [InlineData("   ", true)]
    [InlineData("-", true)]
    [InlineData("__UNSET__", true)]
    [InlineData(" - ", false)]
    [InlineData("garrelor.eu.auth0.com", false)]
    public void Auth0Value_IsMissingOnlyWhenBlankOrAnExactPlaceholder(string? value, bool expected) =>
        Assert.Equal(expected, MauiProgram.IsMissingOrAspireSentinel(value));

    /// <summary>
    /// Only null or whitespace falls back to the loopback default. Anything else, even text that is
    /// not a URL, is returned unchanged.
    /// </summary>
    [Theory]
    [InlineData(null, "https://localhost:7241")]
    [InlineData("  ", "https://localhost:7241")]
    [InlineData("http://127.0.0.1:5180/", "http://127.0.0.1:5180/")]
    [InlineData("not a url", "not a url")]
    public void ApiBaseUrl_FallsBackToTheLoopbackPlaceholderOnlyWhenBlank(string? configured, string expected) =>
        Assert.Equal(expected, MauiProgram.ResolveApiBaseUrl(configured));

    [Theory]
    [InlineData("", true)]
    [InlineData("https://LocalHost:7241", true)]
    [InlineData("http://127.0.0.1:5180/", true)]
    [InlineData("http://10.0.2.2:5000", true)]
    [InlineData("http://[::1]:5000", true)]
    [InlineData("https://api.garrelor.example", false)]
    [InlineData("not a url", false)]
    public void LocalhostLeak_IsReportedForLoopbackHostsOnly(string apiBaseUrl, bool expected) =>
        Assert.Equal(expected, MauiProgram.LooksLikeLocalhost(apiBaseUrl));
}
