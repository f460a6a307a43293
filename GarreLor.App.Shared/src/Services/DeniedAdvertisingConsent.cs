using GarreLor.Ads.Abstractions;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// No consent claim of any kind: advertising is never personalized, and no TC string is reported.
/// </summary>
public sealed class DeniedAdvertisingConsent : IAdvertisingConsent
{
    /// <summary>
    /// Fixed false regardless of any user choice, so consumers must not expect this to change at
    /// runtime.
    /// </summary>
    public bool HasAdvertisingConsent => false;

    public string? TcString => null;
}
