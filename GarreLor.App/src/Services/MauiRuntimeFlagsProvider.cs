using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI's implementation of <see cref="IRuntimeFlagsSnapshotProvider"/>. Fetches the server's runtime-flags
/// snapshot through <see cref="IGarreLorApiClient.GetRuntimeFlagsAsync"/> in <see cref="PrimeAsync"/>,
/// caches it in memory, and serves it to every reader via <see cref="Current"/>. Not a per-call network
/// round-trip.
/// </summary>
public sealed class MauiRuntimeFlagsProvider : IRuntimeFlagsSnapshotProvider
{
    private readonly IGarreLorApiClient _api;
    private readonly ILogger<MauiRuntimeFlagsProvider> _logger;

    public MauiRuntimeFlagsProvider(IGarreLorApiClient api, ILogger<MauiRuntimeFlagsProvider> logger)
    {
        _api = api;
        _logger = logger;
    }

    /// <inheritdoc />
    public RuntimeFlagsSnapshotDto? Current { get; private set; }

    /// <summary>
    /// Fetches the snapshot and caches it in <see cref="Current"/>. Non-fatal on any failure — the
    /// failure is logged and <see cref="Current"/> is reset to <c>null</c>.
    /// </summary>
    public async Task PrimeAsync(CancellationToken ct = default)
    {
        try
        {
            // Current keeps its previous value until the fetch completes, so readers during a
            // re-prime still see the old snapshot.
            Current = await _api.GetRuntimeFlagsAsync(ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "RuntimeFlags: snapshot fetch failed — the four runtime-toggled flags stay on their config-backed value for this session.");
            // A failed re-prime also drops any snapshot cached earlier, instead of keeping it.
            Current = null;
        }
    }
}
