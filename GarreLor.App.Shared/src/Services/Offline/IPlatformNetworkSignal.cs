/*
 * Tells whether the OS reports a network, with an event raised when that changes.
 */
namespace GarreLor.App.Shared.Services.Offline;

public interface IPlatformNetworkSignal
{
    bool HasNetwork { get; }
    event Action? NetworkChanged;
}
