/*
 * Declares the ads runtime configuration cache, read synchronously through Current or fetched
 * through GetAsync.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using GarreLor.Shared.DTOs.Ads;
using System.Net.Http.Json;

namespace GarreLor.App.Shared.Services;

public interface IAdsRuntimeConfigState : IColdCacheFetchDiagnostics, IColdCachePrimeFetch
{
    Task<AdsRuntimeConfigDto> GetAsync(CancellationToken ct = default);
    AdsRuntimeConfigDto Current { get; }
    void Invalidate();

    /// <summary>
    /// Default priming calls GetAsync and drops the apiTimeout argument.
    /// </summary>
    Task IColdCachePrimeFetch.PrimeAsync(TimeSpan apiTimeout, CancellationToken ct) => GetAsync(ct);
}
