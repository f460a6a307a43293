using GarreLor.Ads.Abstractions;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// TcString is nullable independently of HasAdvertisingConsent, so callers check the two
/// separately.
/// </summary>
public interface IAdvertisingConsent
{
    bool HasAdvertisingConsent { get; }
    string? TcString { get; }
}
