/*
 * Registers Unity Ads as the scoped display-ad service and binds its options from the
 * "Ads:Unity:Mobile" configuration section, the same path as UnityAdsOptions.SectionName.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Unity.Mobile;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddUnityAdsAdProvider(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.Configure<UnityAdsOptions>(configuration.GetSection("Ads:Unity:Mobile"));
        services.AddScoped<IDisplayAdService, UnityAdService>();
        return services;
    }
}
