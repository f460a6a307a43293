namespace GarreLor.App.Shared.Services;

/// <summary>
/// The shape of the cold-cache primer's retry schedule. It is kept out of the service so the
/// schedule can be tested by value rather than by wall clock.
/// </summary>
/// <param name="MaxAttempts">How many prime rounds are attempted.</param>
/// <param name="InitialRetryDelay">The delay before the first retry.</param>
/// <param name="MaxRetryDelay">The ceiling on the delay between retries.</param>
/// <param name="ReadinessBudget">How long readiness waits on the critical caches.</param>
/// <param name="MaxRearms">How many times the primer may be re-armed.</param>
/// <param name="PrimeApiTimeoutOverride">
/// Replaces <see cref="DefaultPrimeApiTimeout"/> as the per-round timeout when set.
/// </param>
public sealed record ColdCachePrimerOptions(int MaxAttempts, TimeSpan InitialRetryDelay, TimeSpan MaxRetryDelay, TimeSpan ReadinessBudget, int MaxRearms = 3, TimeSpan? PrimeApiTimeoutOverride = null)
{
    /// <summary>
    /// The per-round timeout used when no <see cref="PrimeApiTimeoutOverride"/> is given.
    /// </summary>
    public static readonly TimeSpan DefaultPrimeApiTimeout = TimeSpan.FromSeconds(8);

    /// <summary>
    /// The timeout a prime round hands each refresh. It is <see cref="PrimeApiTimeoutOverride"/> when set,
    /// and <see cref="DefaultPrimeApiTimeout"/> otherwise.
    /// </summary>
    public TimeSpan PrimeApiTimeout => PrimeApiTimeoutOverride ?? DefaultPrimeApiTimeout;

    /// <summary>
    /// The shipped schedule.
    /// </summary>
    public static readonly ColdCachePrimerOptions Default = new(
        MaxAttempts: 5,
        InitialRetryDelay: TimeSpan.FromSeconds(1),
        MaxRetryDelay: TimeSpan.FromSeconds(8),
        ReadinessBudget: TimeSpan.FromMilliseconds(2500),
        MaxRearms: 3);
}
