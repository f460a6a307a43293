namespace GarreLor.App.Shared.Services;

/// <summary>
/// A cache the cold-cache primer can fill at start-up, within the caller's API timeout.
/// </summary>
public interface IColdCachePrimeFetch
{
    Task PrimeAsync(TimeSpan apiTimeout, CancellationToken ct);
}
