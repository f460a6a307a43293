/*
 * Registers the sample provider: it binds SampleWebAdsOptions from its configuration section and
 * adds the ad service and impression tracker as scoped services.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Samples.Web;

/// <summary>DI helpers for registering the sample web ad provider.</summary>
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddSampleWebAdProvider(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<SampleWebAdsOptions>(configuration.GetSection(SampleWebAdsOptions.SectionName));
        services.AddScoped<SampleWebAdService>();
        // IDisplayAdService resolves through the concrete registration, so within one scope both
        // types return the same SampleWebAdService instance.
        services.AddScoped<IDisplayAdService>(sp => sp.GetRequiredService<SampleWebAdService>());
        services.AddScoped<SampleWebImpressionTracker>();

        return services;
    }
}
