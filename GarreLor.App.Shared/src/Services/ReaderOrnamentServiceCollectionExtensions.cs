/*
 * Registers the reader ornament services, with one shared inline SVG provider for the container's
 * lifetime.
 */
using Microsoft.Extensions.DependencyInjection;

namespace GarreLor.App.Shared.Services;

public static class ReaderOrnamentServiceCollectionExtensions
{
    public static IServiceCollection AddReaderOrnamentServices(this IServiceCollection services)
    {
        services.AddSingleton<IOrnamentInlineSvgProvider, OrnamentInlineSvgProvider>();
        return services;
    }
}
