/*
 * Registers the Google AdSense provider. It binds the options section, adds the options-backed
 * runtime source as a fallback, and exposes a scoped GoogleAdSenseAdService plus the scoped
 * impression interop.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Google.Web;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddGoogleAdSenseAdProvider(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.Configure<GoogleAdSenseOptions>(configuration.GetSection(GoogleAdSenseOptions.SectionName));
        // TryAdd: a runtime source the host registered earlier wins; the options-backed
        // source is the fallback.
        services.TryAddScoped<IAdSenseRuntimeSource, OptionsAdSenseRuntimeSource>();
        services.AddScoped<GoogleAdSenseAdService>();
        // Resolving through the concrete registration means both service types share one instance
        // per scope.
        services.AddScoped<IDisplayAdService>(sp => sp.GetRequiredService<GoogleAdSenseAdService>());

        services.AddScoped<AdSenseImpressionInterop>();

        return services;
    }
}
