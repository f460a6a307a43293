namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Actively checks whether the API answers. The outcome is not returned: it lands in
/// <see cref="ApiReachabilitySignal"/>, and callers read it from <see cref="GarreLor.Offline.Abstractions.IConnectivityState"/>.
/// </summary>
public interface IConnectivityProbe
{
    Task ProbeAsync(CancellationToken ct = default);
}
