namespace GarreLor.App.Shared.Services;

/// <summary>
/// Platform hook for optional client analytics SDKs.
/// </summary>
public interface IClientAnalyticsBootstrapper
{
    /// <summary>
    /// Implementations should honour the token and finish quietly when no SDK is configured.
    /// Start-up awaits this call.
    /// </summary>
    Task BootstrapAsync(CancellationToken ct = default);
}
