/*
 * Registers the Meta provider by binding its options from the section named by SectionName and
 * adding the service as a scoped IDisplayAdService. As a result, each scope gets its own init gate
 * and event subscription.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Meta.Mobile;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddMetaAudienceNetworkAdProvider(
        this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<MetaAudienceNetworkOptions>(configuration.GetSection(MetaAudienceNetworkOptions.SectionName));
        services.AddScoped<IDisplayAdService, MetaAudienceNetworkAdService>();
        return services;
    }
}
