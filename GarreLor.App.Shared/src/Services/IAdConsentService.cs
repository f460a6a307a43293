namespace GarreLor.App.Shared.Services;

/// <summary>
/// RequestAsync returns the same AdConsentStatus type that the Status property exposes.
/// </summary>
public interface IAdConsentService
{
    bool IsAvailable { get; }
    AdConsentStatus Status { get; }
    bool CanRequestAds { get; }
    bool IsPrivacyOptionsRequired { get; }
    Task<AdConsentStatus> RequestAsync(CancellationToken ct = default);
    Task ShowPrivacyOptionsAsync(CancellationToken ct = default);
}
