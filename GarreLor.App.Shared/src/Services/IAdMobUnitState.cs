using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using GarreLor.Shared.DTOs.Ads;
using System.Net.Http.Json;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Cached snapshot of published AdMob units, fetched and invalidated the same way as the house-ad
/// state.
/// </summary>
public interface IAdMobUnitState : IColdCacheFetchDiagnostics, IColdCachePrimeFetch
{
    Task<IReadOnlyList<AdMobUnitDto>> GetAsync(CancellationToken ct = default);
    IReadOnlyList<AdMobUnitDto> Current { get; }

    /// <summary>
    /// <c>true</c> once a fetch settled — even to an empty list. Lets a caller tell
    /// "the snapshot is genuinely empty (no units published)" from "never collected".
    /// </summary>
    bool HasLiveSnapshot { get; }

    void Invalidate();

    /// <summary>
    /// The default prime ignores the timeout argument unless an implementation provides its own.
    /// </summary>
    Task IColdCachePrimeFetch.PrimeAsync(TimeSpan apiTimeout, CancellationToken ct) => GetAsync(ct);
}
