/*
 * Exposes the connectivity status and IsOnline, with a StatusChanged event, asynchronous
 * initialization and an on-demand Reevaluate.
 */
using GarreLor.Offline.Abstractions;

namespace GarreLor.App.Shared.Services.Offline;

public interface IConnectivityState
{
    ConnectivityStatus Status { get; }
    bool IsOnline { get; }
    event Action? StatusChanged;
    Task InitializeAsync(CancellationToken cancellationToken = default);
    void Reevaluate();
}
