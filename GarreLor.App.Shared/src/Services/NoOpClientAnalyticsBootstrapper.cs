namespace GarreLor.App.Shared.Services;

/// <summary>
/// Default no-op implementation of <see cref="IClientAnalyticsBootstrapper" />.
/// </summary>
public sealed class NoOpClientAnalyticsBootstrapper : IClientAnalyticsBootstrapper
{
    /// <summary>
    /// Completes at once and ignores the token, so platforms without analytics register this and
    /// start-up never waits.
    /// </summary>
    public Task BootstrapAsync(CancellationToken ct = default) => Task.CompletedTask;
}
