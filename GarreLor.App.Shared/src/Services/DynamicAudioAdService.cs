/*
 * Picks the audio ad provider afresh on every request and hands the placement lookup to it. Each
 * call first awaits the runtime config state's load, then takes the board's AudioProvider, or the
 * constructor fallback when no snapshot is available. It then resolves the matching concrete
 * service from the service provider, so a board change applies to the next ad without a restart.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using GarreLor.Ads.Abstractions;
using GarreLor.Ads.Samples.Audio;
using GarreLor.Ads.Vast.Audio;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// The audio sponsored block's <see cref="IAudioAdService"/>. Resolution order is the admin board's stored
/// <c>audioProvider</c> (/management/ads), then this build's configured fallback; an unknown name falls back
/// to the sample provider.
/// </summary>
public sealed class DynamicAudioAdService : IAudioAdService
{
    private readonly IAdsRuntimeConfigState _state;
    private readonly IServiceProvider _services;
    private readonly ILogger<DynamicAudioAdService> _logger;
    private readonly string _configuredFallback;

    public DynamicAudioAdService(
        IAdsRuntimeConfigState state,
        IServiceProvider services,
        ILogger<DynamicAudioAdService> logger,
        string configuredFallback)
    {
        _state = state;
        _services = services;
        _logger = logger;
        // A blank configured fallback defaults to "Samples", one of the two names Resolve
        // recognises.
        _configuredFallback = string.IsNullOrWhiteSpace(configuredFallback) ? "Samples" : configuredFallback;
    }

    public string ProviderName => "Dynamic (audio)";

    public async Task<AudioAd?> GetAudioAdAsync(AdPlacement placement, CancellationToken ct = default)
        => await (await ResolveAsync(ct)).GetAudioAdAsync(placement, ct);

    private async Task<IAudioAdService> ResolveAsync(CancellationToken ct)
    {
        // Load the board before reading Current.
        await _state.GetAsync(ct);

        // Current can still be null after GetAsync; the configured fallback then names the
        // provider.
        var name = _state.Current?.AudioProvider ?? _configuredFallback;
        return Resolve(name);
    }

    private IAudioAdService Resolve(string name)
    {
        // Only "Vast" and "Samples" match, case-insensitively; any other name, such as "Sample",
        // logs a warning and gets the sample service.
        return name switch
        {
            _ when string.Equals(name, "Vast", StringComparison.OrdinalIgnoreCase) => _services.GetRequiredService<VastAudioAdService>(),
            _ when string.Equals(name, "Samples", StringComparison.OrdinalIgnoreCase) => _services.GetRequiredService<SampleAudioAdService>(),
            _ => FallbackOnUnknown(name),
        };
    }

    private IAudioAdService FallbackOnUnknown(string requested)
    {
        _logger.LogWarning("AdsRuntimeConfig.AudioProvider='{Requested}' is not a known audio provider — falling back to Samples.", requested);
        return _services.GetRequiredService<SampleAudioAdService>();
    }
}
