using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Samples.Mobile;

/// <summary>Registration helpers for the sample mobile ad provider.</summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers <see cref="SampleMobileAdService"/> as the active <see cref="IDisplayAdService"/> plus
    /// <see cref="SampleMobileImpressionTracker"/>.
    /// </summary>
    public static IServiceCollection AddSampleMobileAdProvider(this IServiceCollection services, IConfiguration configuration)
    {
        // Options bind lazily from the section, so a missing section keeps the default
        // "/subscription" click URL.
        services.Configure<SampleMobileAdsOptions>(configuration.GetSection(SampleMobileAdsOptions.SectionName));
        // Scoped registration adds another IDisplayAdService; when several are registered,
        // resolving the single service returns the last one added.
        services.AddScoped<IDisplayAdService, SampleMobileAdService>();
        services.AddScoped<SampleMobileImpressionTracker>();
        return services;
    }
}
