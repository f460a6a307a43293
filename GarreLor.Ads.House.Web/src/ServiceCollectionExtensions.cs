using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GarreLor.Ads.House.Web;

/// <summary>
/// Registration for the house display provider.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the rotation policy and the house provider.
    /// <paramref name="absoluteOriginFactory"/> supplies the origin the
    /// rendering bakes into its emitted markup; omit it and the markup keeps
    /// relative paths.
    /// </summary>
    public static IServiceCollection AddHouseAdProvider(
        this IServiceCollection services,
        Func<IServiceProvider, string?>? absoluteOriginFactory = null)
    {
        // A single rotation instance keeps per-placement counters and warned languages for the
        // whole process.
        services.TryAddSingleton<HouseAdRotation>();
        // A source registered earlier by the host wins; otherwise the null
        // source keeps the provider resolvable.
        services.TryAddScoped<IHouseAdSource, NullHouseAdSource>();
        // The factory runs once per scope, so a origin that depends on the request is read fresh
        // for each one.
        services.AddScoped<HouseAdService>(sp => new HouseAdService(
            sp.GetRequiredService<IHouseAdSource>(),
            sp.GetRequiredService<HouseAdRotation>(),
            sp.GetService<IHouseAdImpressionSink>(),
            sp.GetService<Microsoft.Extensions.Logging.ILogger<HouseAdService>>(),
            absoluteOriginFactory?.Invoke(sp)));
        // Both registrations resolve to the same scoped instance, so the interface and the
        // concrete type share one service per scope.
        services.AddScoped<GarreLor.Ads.Abstractions.IDisplayAdService>(
            sp => sp.GetRequiredService<HouseAdService>());

        return services;
    }
}

/// <summary>
/// The fallback when no host supplies a creative source: always empty, so the
/// house provider no-fills instead of failing at startup.
/// </summary>
internal sealed class NullHouseAdSource : IHouseAdSource
{
    public IReadOnlyList<HouseCreative> Current => [];

    public string? CurrentLanguage => null;
}
