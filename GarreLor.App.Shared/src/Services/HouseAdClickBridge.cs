using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Carries a house-ad click from the JS iframe bridge into <see cref="IExternalLinkOpener"/>.
/// </summary>
/// <remarks>
/// A house-ad iframe is a separate document, so the JS listener posts the clicked URL up via JSInterop
/// and this seam does the actual open.
/// </remarks>
public sealed class HouseAdClickBridge : IHouseAdClickBridge, IDisposable
{
    private readonly IExternalLinkOpener _opener;
    private readonly ILogger<HouseAdClickBridge> _logger;
    private DotNetObjectReference<HouseAdClickBridge>? _selfRef;

    /// <summary>
    /// The runtime the live <see cref="_selfRef"/> was registered against. A call from a different
    /// runtime disposes the old reference and registers a fresh one.
    /// </summary>
    private IJSRuntime? _trackedBy;

    // Concurrent first clicks must not double-register, and a call from a new runtime must not
    // orphan the previous runtime's .NET reference.
    private readonly SemaphoreSlim _gate = new(1, 1);

    private bool _disposed;

    public HouseAdClickBridge(IExternalLinkOpener opener, ILogger<HouseAdClickBridge>? logger = null)
    {
        _opener = opener;
        _logger = logger ?? NullLogger<HouseAdClickBridge>.Instance;
    }

    /// <summary>
    /// Registers this service as the JS bridge's <c>[JSInvokable]</c> target.
    /// </summary>
    /// <returns>
    /// <c>true</c> when the bridge is now live; <c>false</c> when there is nothing to bridge to yet.
    /// Nothing is latched before success, so a failed attempt can be retried on the next call.
    /// </returns>
    public async Task<bool> InitializeAsync(IJSRuntime js)
    {
        // After Dispose the gate is gone, so the call returns before touching it; a call already
        // waiting on the gate is not covered by this check.
        if (_disposed)
        {
            return false;
        }

        await _gate.WaitAsync().ConfigureAwait(false);

        try
        {
            // Register against the runtime that calls. A reference from another runtime is disposed
            // and replaced, never reused.
            if (_selfRef is null || !ReferenceEquals(_trackedBy, js))
            {
                // Disposing before replacing keeps the previous runtime from holding a live
                // reference to this service.
                _selfRef?.Dispose();
                _selfRef = DotNetObjectReference.Create(this);
                _trackedBy = js;
            }

            // Runs on every call, including the already-registered path, so a page that reloaded
            // its script gets the handler again.
            await js.InvokeVoidAsync("garreLorHouseAds.init", _selfRef).ConfigureAwait(false);
            return true;
        }
        catch (JSException ex)
        {
            // No garreLorHouseAds shim on this host; the next attempt re-runs init.
            _logger.LogDebug(ex, "House-ad click bridge: garreLorHouseAds.init is unavailable on this host.");
            return false;
        }
        catch (JSDisconnectedException ex)
        {
            _logger.LogDebug(ex, "House-ad click bridge: the circuit went away before init completed.");
            return false;
        }
        catch (InvalidOperationException ex)
        {
            // The runtime refused the call; click-out stays inactive until a later attempt succeeds.
            _logger.LogDebug(ex, "House-ad click bridge: init refused; click-out is inactive for this runtime.");
            return false;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// The JS side calls this by the name "OpenExternal", so renaming the attribute breaks the
    /// click-out.
    /// </summary>
    [JSInvokable("OpenExternal")]
    public Task OpenExternalAsync(string url) =>
        JsCallbackGuard.RunAsync(_logger, nameof(OpenExternalAsync), () => _opener.OpenAsync(url), url);

    public void Dispose()
    {
        _disposed = true;
        // The gate is disposed last, after the flag is set, so InitializeAsync callers arriving
        // afterwards leave before waiting on it.
        _selfRef?.Dispose();
        _gate.Dispose();
    }
}
