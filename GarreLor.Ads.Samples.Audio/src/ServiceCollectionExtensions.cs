/*
 * Registers the sample audio provider, binding its options from the Ads:Samples:Audio section and
 * adding the ad service and impression tracker as scoped services.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Samples.Audio;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddSampleAudioAdProvider(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<SampleAudioAdsOptions>(
            configuration.GetSection(SampleAudioAdsOptions.SectionName));

        services.AddScoped<SampleAudioAdService>();
        // The interface resolves through the concrete registration, so within one scope both yield
        // the same instance.
        services.AddScoped<IAudioAdService>(sp => sp.GetRequiredService<SampleAudioAdService>());

        services.AddScoped<SampleAudioImpressionTracker>();
        services.AddScoped<IAudioAdImpressionTracker>(sp => sp.GetRequiredService<SampleAudioImpressionTracker>());

        return services;
    }
}
