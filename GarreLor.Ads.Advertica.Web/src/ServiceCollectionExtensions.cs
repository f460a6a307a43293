namespace GarreLor.Ads.Advertica.Web;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using GarreLor.Ads.Abstractions;

/// <summary>
/// Registers Advertica with the shared Web ad host: the scoped <see cref="AdverticaAdService"/>
/// plus its <see cref="IDisplayAdService"/> facade.
/// </summary>
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddAdverticaAdProvider(this IServiceCollection services)
    {
        // No-op default unless the host registers a real runtime source.
        services.TryAddSingleton<IAdverticaRuntimeSource, NullAdverticaRuntimeSource>();

        // Scoped, so the service lives no longer than the per-request runtime source it may be
        // given.
        services.AddScoped<AdverticaAdService>();
        // Resolving through the concrete registration makes the facade and AdverticaAdService the
        // same instance within a scope, not two separate ones.
        services.AddScoped<IDisplayAdService>(sp => sp.GetRequiredService<AdverticaAdService>());
        return services;
    }
}
