namespace GarreLor.App.Shared.Services;

/// <summary>
/// An optional diagnostic a cache exposes: the last fetch failure that left it cold.
/// </summary>
/// <remarks>
/// A consumer probes for this interface. When a cache does not implement it, or has nothing to
/// report, it reads as "no failure recorded" (<c>null</c>).
/// </remarks>
public interface IColdCacheFetchDiagnostics
{
    /// <summary>
    /// The diagnostic for the last failed fetch, or <c>null</c>.
    /// </summary>
    /// <remarks>
    /// The default is <c>null</c>, so a cache with nothing to report needs no member of its own.
    /// </remarks>
    ColdCacheFailure? LastFetchFailure => null;
}
