using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Vast.Audio;

/// <summary>
/// Request-scoped consent signal forwarded into the VAST audio request. When
/// <see cref="GdprApplies"/> is set, the resolved <see cref="TcString"/> expands the
/// <c>[gdpr_consent]</c> / <c>${GDPR_CONSENT}</c> VAST macros.
/// </summary>
/// <param name="HasAdvertisingConsent">
/// Whether the listener allows advertising; when false no ad request is made.
/// </param>
/// <param name="GdprApplies">Whether GDPR governs the request.</param>
/// <param name="TcString">Validated IAB TCF string, or <c>null</c> when none.</param>
public sealed record VastConsentSignal(bool HasAdvertisingConsent, bool GdprApplies, string? TcString);

/// <summary>
/// Request-scoped source of the VAST audio tag URL and the advertisement-consent signal
/// (<see cref="VastConsentSignal"/>).
/// </summary>
public interface IVastAudioRuntimeSource
{
    /// <summary>
    /// Resolved VAST audio tag URL for the current request, or <c>null</c> when unset.
    /// </summary>
    string? GetAudioTagUrl();

    /// <summary>Carried advertisement-consent signal, or <c>null</c> when not captured.</summary>
    VastConsentSignal? GetConsent();
}

/// <summary>
/// Default <see cref="IVastAudioRuntimeSource"/> registered by the extension. It supplies
/// neither a tag URL nor a consent signal, so the service falls back to the bound
/// <see cref="VastAudioOptions"/> (section <c>Ads:Vast</c>). A host can replace the DI
/// registration with its own source.
/// </summary>
public sealed class OptionsVastAudioRuntimeSource : IVastAudioRuntimeSource
{
    private readonly IOptions<VastAudioOptions> _options;

    public OptionsVastAudioRuntimeSource(IOptions<VastAudioOptions> options)
    {
        _options = options;
    }

    /// <inheritdoc />
    public string? GetAudioTagUrl()
    {
        // Always null, so the service reads the tag URL from VastAudioOptions.AudioTagUrl instead.
        return null;
    }

    /// <inheritdoc />
    public VastConsentSignal? GetConsent() => null;
}

/// <summary>
/// Wires the VAST audio ad provider into a host: the typed <see cref="System.Net.Http.HttpClient"/>
/// carries the fetch, and the audio + impression services are forwarded to the abstractions
/// interfaces.
/// </summary>
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddVastAudioAdProvider(
        this IServiceCollection services, IConfiguration configuration)
    {
        // Binds VastAudioOptions from Ads:Vast; missing keys keep the property defaults, such as a
        // 3-second timeout and audio/mpeg.
        services.Configure<VastAudioOptions>(configuration.GetSection(VastAudioOptions.SectionName));
        // TryAdd leaves any source a host registered earlier in place, so the host's choice wins
        // over this default.
        services.TryAddScoped<OptionsVastAudioRuntimeSource>();
        // Forwarding to the concrete registration makes the interface and the class resolve to one
        // instance per scope.
        services.TryAddScoped<IVastAudioRuntimeSource>(sp => sp.GetRequiredService<OptionsVastAudioRuntimeSource>());

        // The typed client gives VastAudioAdService an HttpClient from the factory, which the
        // constructor may change by setting a timeout.
        services.AddHttpClient<VastAudioAdService>();
        // Resolving through the typed-client registration makes IAudioAdService get the
        // factory-configured HttpClient too.
        services.AddScoped<IAudioAdService>(sp => sp.GetRequiredService<VastAudioAdService>());

        // The named client keeps beacon traffic on its own configuration, apart from the VAST
        // fetch client and its timeout.
        services.AddHttpClient<VastAudioImpressionTracker>(VastAudioImpressionTracker.BeaconHttpClientName);
        services.AddScoped<IAudioAdImpressionTracker>(
            sp => sp.GetRequiredService<VastAudioImpressionTracker>());

        return services;
    }
}
