using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.MediaNet.Web;

/// <summary>
/// DI registration for the Media.net web provider.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers <see cref="MediaNetAdService"/> and exposes it as an <see cref="IDisplayAdService"/>.
    /// </summary>
    public static IServiceCollection AddMediaNetAdProvider(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Binds options lazily from the section; a missing section leaves the defaults, so no ads
        // are served.
        services.Configure<MediaNetOptions>(configuration.GetSection(MediaNetOptions.SectionName));
        services.AddScoped<MediaNetAdService>();
        // Forwards to the concrete registration so both service types resolve to the same instance
        // within a scope.
        services.AddScoped<IDisplayAdService>(sp => sp.GetRequiredService<MediaNetAdService>());
        return services;
    }
}
