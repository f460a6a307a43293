/*
 * Returns the same audio ad for every placement, built from the bound options rather than fetched,
 * with no companion image or impression URLs.
 */
using Microsoft.Extensions.Options;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Samples.Audio;

/// <summary>
/// Sample audio ad service. For repo demos and local testing only.
/// </summary>
public sealed class SampleAudioAdService : IAudioAdService
{
    private readonly SampleAudioAdsOptions _options;

    public SampleAudioAdService(IOptions<SampleAudioAdsOptions> options)
    {
        // Options are read once here, so later changes to the bound values do not reach this
        // instance.
        _options = options.Value;
    }

    public string ProviderName => "Samples.Audio";

    public Task<AudioAd> GetAudioAdAsync(AdPlacement placement, CancellationToken ct = default)
    {
        // The token is ignored and the task is already complete.
        return Task.FromResult(new AudioAd(
            Placement: placement,
            AudioUrl: _options.AudioAdUrl,
            CompanionImageUrl: null,
            ClickUrl: _options.ClickUrl,
            AltText: "Sample between-chapter audio advertisement",
            ImpressionUrls: null,
            Network: "Sample"));
    }
}
