using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.Ads.PropellerAds.Web;

/// <summary>
/// Bound from the `Ads:PropellerAds:Web` configuration section. Configure via appsettings or env var:
/// <code>
/// "Ads": {
///   "PropellerAds": {
///     "Web": {
///       "IppSnippet": "&lt;script&gt;(function(s){...}({\"zoneId\":YOUR_ZONE_ID,\"extPid\":null}))&lt;/script&gt;"
///     }
///   }
/// }
/// </code>
/// Or env var `Ads__PropellerAds__Web__IppSnippet`.
/// </summary>
public class PropellerAdsOptions
{
    /// <summary>
    /// The colons are configuration path separators. In environment variables they become double
    /// underscores, as in `Ads__PropellerAds__Web`.
    /// </summary>
    public const string SectionName = "Ads:PropellerAds:Web";

    /// <summary>
    /// The empty default keeps the bound value non-null when the key is missing.
    /// </summary>
    public string IppSnippet { get; set; } = string.Empty;

    /// <summary>
    /// Verified Monetag `sw.js` body, served verbatim at the app's `/sw.js`
    /// when web push is enabled.
    /// Configure via appsettings or env var
    /// `Ads__PropellerAds__Web__VerificationSwScript`.
    /// </summary>
    public string VerificationSwScript { get; set; } = string.Empty;
}

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddPropellerAdsAdProvider(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.Configure<PropellerAdsOptions>(configuration.GetSection(PropellerAdsOptions.SectionName));
        // The concrete type is registered once, and the interface resolves through it. Within a
        // scope, both then share one instance.
        services.AddScoped<PropellerAdsAdService>();
        // The fully qualified name is needed because this file does not import the abstractions
        // namespace.
        services.AddScoped<global::GarreLor.Ads.Abstractions.IDisplayAdService>(sp =>
            sp.GetRequiredService<PropellerAdsAdService>());
        return services;
    }
}
