namespace GarreLor.Ads.Abstractions;

/// <summary>
/// Supplies the install-beacon token sent in the <see cref="InstallBeaconTokenWire.HeaderName"/> header.
/// </summary>
public interface IInstallBeaconTokenProvider
{
    /// <summary>Gets the current token, minting one when none is held.</summary>
    Task<string> GetTokenAsync(CancellationToken cancellationToken = default);

    /// <summary>Discards the held token so the next call mints a fresh one.</summary>
    void Invalidate();
}
