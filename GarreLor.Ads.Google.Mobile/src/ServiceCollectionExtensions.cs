using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Google.Mobile;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Wires the AdMob mobile provider as the <see cref="IDisplayAdService"/>.
    /// </summary>
    public static IServiceCollection AddGoogleAdMobAdProvider(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Options are bound from the Ads:Google:Mobile section; keys missing there keep their
        // defaults.
        services.Configure<GoogleAdMobOptions>(configuration.GetSection("Ads:Google:Mobile"));

        // TryAdd lets a host registration made earlier take precedence over these defaults.
        services.TryAddScoped<IAdMobRuntimeSource, OptionsAdMobRuntimeSource>();

        // Hosts register a real viewer birth-date source when they have one; the default
        // reports the viewer's age as unknown.
        services.TryAddSingleton<IAdViewerAgeSource, UnknownAdViewerAgeSource>();
        // Registered so the guard and services share one clock that tests can replace by
        // registering their own first.
        services.TryAddSingleton(TimeProvider.System);

        services.AddScoped<GoogleAdMobAdService>();
        // Forwards to the same scoped instance, so resolving either type within a scope yields one
        // service.
        services.AddScoped<IDisplayAdService>(sp => sp.GetRequiredService<GoogleAdMobAdService>());

        return services;
    }
}
