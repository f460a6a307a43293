namespace GarreLor.Ads.Google.Mobile;

/// <summary>
/// Tells the provider whether the host has finished loading its runtime configuration.
/// </summary>
public interface IAdMobRuntimeReadiness
{
    /// <summary>False only while the host is still loading remote/runtime configuration.</summary>
    bool IsReady { get; }

    /// <summary>
    /// Waits until the host's runtime configuration is ready; <paramref name="ct"/> ends the wait.
    /// </summary>
    Task<bool> WaitUntilReadyAsync(CancellationToken ct = default);
}
