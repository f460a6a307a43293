using GarreLor.Ads.Vast.Audio;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Resolves the sponsored-block audio source at request time: the Admin board's <c>audioVastTagUrl</c>
/// (/management/ads) over the configured fallback, plus the consent signal reported by
/// <see cref="IAdvertisingConsent"/>.
/// </summary>
public sealed class DbVastAudioRuntimeSource : IVastAudioRuntimeSource
{
    private readonly IAdsRuntimeConfigState _runtimeConfig;
    private readonly IAdvertisingConsent _consent;
    private readonly OptionsVastAudioRuntimeSource _fallback;

    public DbVastAudioRuntimeSource(
        IAdsRuntimeConfigState runtimeConfig,
        IAdvertisingConsent consent,
        OptionsVastAudioRuntimeSource fallback)
    {
        _runtimeConfig = runtimeConfig;
        _consent = consent;
        _fallback = fallback;
    }

    // An unloaded snapshot or a blank URL falls through to the configured URL.
    public string? GetAudioTagUrl()
    {
        var configured = _runtimeConfig.Current?.AudioVastTagUrl;
        // The fallback's own answer is returned untrimmed; only the board value is trimmed.
        return string.IsNullOrWhiteSpace(configured) ? _fallback.GetAudioTagUrl() : configured.Trim();
    }

    public VastConsentSignal GetConsent()
    {
        var tcString = _consent.TcString;
        // A whitespace-only TC string counts as absent, so the signal never carries a blank string
        // alongside hasTcString=true.
        var hasTcString = !string.IsNullOrWhiteSpace(tcString);
        return new VastConsentSignal(
            _consent.HasAdvertisingConsent,
            hasTcString,
            hasTcString ? tcString!.Trim() : null);
    }
}
