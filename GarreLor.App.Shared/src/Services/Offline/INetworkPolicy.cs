/*
 * Exposes whether the device is on an unmetered network.
 */
namespace GarreLor.App.Shared.Services.Offline;

public interface INetworkPolicy
{
    bool IsOnUnmeteredNetwork { get; }
}
