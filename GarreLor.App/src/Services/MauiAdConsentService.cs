/*
 * Adapts the ad bridge to the consent-service interface: each property reads the bridge's current
 * state, and both async calls delegate to the bridge.
 */
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

/// <summary>
/// The consent seam over <see cref="MauiAdMobBridge"/>'s UMP state; this type only adapts it.
/// </summary>
public sealed class MauiAdConsentService : IAdConsentService
{
    private readonly MauiAdMobBridge _bridge;

    public MauiAdConsentService(MauiAdMobBridge bridge) => _bridge = bridge;

    public bool IsAvailable => _bridge.IsActive;
    public AdConsentStatus Status => _bridge.ConsentStatus;
    public bool CanRequestAds => _bridge.CanRequestAds;
    public bool IsPrivacyOptionsRequired => _bridge.IsPrivacyOptionsRequired;

    public Task<AdConsentStatus> RequestAsync(CancellationToken ct = default) =>
        _bridge.RequestConsentAsync(ct, force: true);

    public async Task ShowPrivacyOptionsAsync(CancellationToken ct = default)
    {
        await _bridge.ShowPrivacyOptionsAsync(ct);
        // Runs only after the privacy-options call completes, so the status is re-read once the
        // form has been dismissed.
        _bridge.RefreshConsentStatus();
    }
}
