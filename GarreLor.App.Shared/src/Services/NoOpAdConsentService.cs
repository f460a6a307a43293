namespace GarreLor.App.Shared.Services;

/// <summary>
/// Safe default seam that reports no ad consent for non-UMP hosts. It never allows ad requests; native mobile
/// hosts replace it with the Google UMP implementation before ad SDKs are initialized.
/// </summary>
public sealed class NoOpAdConsentService : IAdConsentService
{
    /// <summary>
    /// CanRequestAds stays false, so a host that keeps this default never requests ads.
    /// </summary>
    public bool IsAvailable => false;
    public AdConsentStatus Status => AdConsentStatus.Unknown;
    public bool CanRequestAds => false;
    public bool IsPrivacyOptionsRequired => false;

    public Task<AdConsentStatus> RequestAsync(CancellationToken ct = default) =>
        Task.FromResult(AdConsentStatus.Unknown);

    public Task ShowPrivacyOptionsAsync(CancellationToken ct = default) => Task.CompletedTask;
}
