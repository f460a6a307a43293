/*
 * Tests the PropellerAds registration against in-memory configuration. One test resolves the
 * display-ad interface and the concrete service from one scope and checks what they serve. Another
 * checks the default for a missing section. The rest check how MonetagServiceWorker.ResolveBody
 * chooses between a configured script and its built-in worker. Each test builds its own container
 * through Provider, so the tests share no state.
 */
using GarreLor.Ads.Abstractions;
using GarreLor.Ads.PropellerAds.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Tests.AdsPropellerAdsWeb;

public class PropellerAdsTests
{
    /// <summary>
    /// Passing null leaves the key out entirely, which is how the missing-section case arises; an
    /// empty string would instead bind an explicit empty value.
    /// </summary>
    private static ServiceProvider Provider(string? ippSnippet)
    {
        var values = new Dictionary<string, string?>();
        if (ippSnippet is not null) values["Ads:PropellerAds:Web:IppSnippet"] = ippSnippet;
        var config = new ConfigurationBuilder().AddInMemoryCollection(values).Build();
        return new ServiceCollection().AddPropellerAdsAdProvider(config).BuildServiceProvider();
    }

    [Fact]
    public async Task AddPropellerAdsAdProvider_serves_the_ipp_snippet_and_no_banner_or_interstitial()
    {
        using var sp = Provider("<script>zone</script>");
        using var scope = sp.CreateScope();

        var display = scope.ServiceProvider.GetRequiredService<IDisplayAdService>();
        var propeller = scope.ServiceProvider.GetRequiredService<PropellerAdsAdService>();

        // Reference equality shows that the interface resolves to the scoped concrete service, not
        // to a second instance.
        Assert.Same(propeller, display);
        Assert.Equal("PropellerAds (Monetag IPP)", display.ProviderName);
        Assert.Equal("<script>zone</script>", propeller.IppSnippet);
        Assert.Null(await display.GetBannerAsync(AdPlacement.StoryDetail, AdSize.MediumRectangle));
        Assert.Null(await display.GetInterstitialAsync(AdPlacement.ReaderInterstitial));
    }

    [Fact]
    public void Missing_section_binds_an_empty_snippet_not_null()
    {
        using var sp = Provider(null);
        using var scope = sp.CreateScope();

        Assert.Equal(string.Empty, scope.ServiceProvider.GetRequiredService<PropellerAdsAdService>().IppSnippet);
    }

    [Fact]
    public void ResolveBody_serves_the_configured_verification_script_only_when_push_is_enabled()
    {
        const string verified = "importScripts('https://example.invalid/sw.js');";

        Assert.Equal(verified, MonetagServiceWorker.ResolveBody(true, verified));
    }

    /// <summary>
    /// The rows cover each way to miss the configured script: push disabled with a script present,
    /// and push enabled with a null, empty or whitespace-only script.
    /// </summary>
    [Theory]
    [InlineData(false, "importScripts('x');")]
    [InlineData(true, null)]
    [InlineData(true, "")]
    [InlineData(true, "   ")]
    public void ResolveBody_falls_back_to_the_self_unregistering_worker(bool enabled, string? script)
    {
        var body = MonetagServiceWorker.ResolveBody(enabled, script);

        // Same rather than Equal: the fallback must be the exact static string, not merely equal
        // text.
        Assert.Same(MonetagServiceWorker.SelfUnregisterScript, body);
        Assert.Contains("sub.unsubscribe()", body);
        Assert.Contains("self.registration.unregister()", body);
        Assert.Contains("e.notification.close()", body);
    }
}
