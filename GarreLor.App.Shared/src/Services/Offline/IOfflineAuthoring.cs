/*
 * Exposes support and online flags and an asynchronous refresh for offline authoring.
 */
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

public interface IOfflineAuthoring
{
    bool IsSupported { get; }
    bool IsOnline { get; }
    Task RefreshAsync(CancellationToken ct = default);
}
