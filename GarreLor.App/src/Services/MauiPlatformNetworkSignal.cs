/*
 * Adapts MAUI IConnectivity to the offline layer's network signal. HasNetwork is true only for
 * NetworkAccess.Internet, so constrained or local-only access counts as no network. The platform
 * handler is attached on the first subscriber and stays attached until Dispose.
 */
using GarreLor.App.Shared.Services.Offline;
using Microsoft.Maui.Networking;

namespace GarreLor.App.Services;

/// <summary>
/// Live platform network reachability. Reads <c>IConnectivity.NetworkAccess</c> on demand and
/// raises <see cref="NetworkChanged"/> from <c>IConnectivity.ConnectivityChanged</c>; subscribes
/// lazily and unsubscribes in <see cref="Dispose"/>.
/// </summary>
public sealed class MauiPlatformNetworkSignal : IPlatformNetworkSignal, IDisposable
{
    private readonly IConnectivity _connectivity;
    private Action? _networkChanged;
    /// <summary>
    /// Keeps OnConnectivityChanged from being attached twice, which would raise NetworkChanged
    /// twice per change.
    /// </summary>
    private bool _subscribed;

    public MauiPlatformNetworkSignal(IConnectivity connectivity)
    {
        _connectivity = connectivity;
    }

    public bool HasNetwork => _connectivity.NetworkAccess == NetworkAccess.Internet;

    public event Action? NetworkChanged
    {
        add
        {
            _networkChanged += value;
            if (!_subscribed)
            {
                _subscribed = true;
                _connectivity.ConnectivityChanged += OnConnectivityChanged;
            }
        }

        remove
        {
            // Removing the last handler leaves the platform subscription in place; only Dispose
            // detaches it.
            _networkChanged -= value;
        }
    }

    private void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        // The event carries no arguments, so the new state has to be read from HasNetwork.
        _networkChanged?.Invoke();
    }

    public void Dispose()
    {
        if (_subscribed)
        {
            _subscribed = false;
            _connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }

        // Drops every handler. Adding one after Dispose attaches to the platform again, because
        // _subscribed is false.
        _networkChanged = null;
    }
}
